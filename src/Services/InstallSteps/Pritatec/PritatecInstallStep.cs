/*
 * Provides the helpers shared by the Pritatec product install steps: copying a folder tree,
 * creating the database folder, creating a desktop shortcut, installing bundled fonts, stopping
 * running program processes and registering the product in Windows' Programs and Features. The
 * base constructor sets only _registryKeys. The other reference fields must be assigned before the
 * helpers that read them are called, or those helpers throw NullReferenceException. InstallFonts
 * and UpdateProgramsAndFeatures report failures through _domain.Error and return false so the
 * caller can stop. Copy, CreateShortcut and StopRunningProcesses catch nothing and let exceptions
 * propagate.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Pritatec.Setup.Core.Services.InstallSteps.Pritatec
{
    public abstract class PritatecInstallStep
    {
        protected CancellationToken _cancellationToken;
        protected IConfiguracoesDaInstalacao _configuracoesDaInstalacao;
        protected IInstallProcess _domain;
        protected IPritatecUtil _pritatecUtil;
        protected string[] _processes;
        /// <summary>
        /// Holds the two uninstall roots: the native one, and the WOW6432Node one under which
        /// 32-bit programs' entries appear on 64-bit Windows.
        /// </summary>
        protected string[] _registryKeys;

        public PritatecInstallStep()
        {
            _registryKeys = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };
        }

        protected void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);
            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// A recursive, depth-first copy that overwrites existing files and creates missing
        /// folders. For example, source\a.txt and source\sub\b.txt become target\a.txt and
        /// target\sub\b.txt. Files present only in the target are left in place.
        /// </summary>
        protected void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        protected void CreateDatabaseDirectory()
        {
            // The folder is created for a main install, or for an additional point
            // (PontoAdicional) only when the Caixa version is selected. An additional point
            // without Caixa gets no Database folder.
            if (!_configuracoesDaInstalacao.PontoAdicional || _configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixaSelecionada)
            {
                var dbDirectory = Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Database");

                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }
            }
        }

        protected void CreateShortcut(string shortcutName, string targetFileDirectory, string fileName)
        {
            string fileDirectory = Path.Combine(targetFileDirectory, fileName);

            // The shortcut is placed on the current user's desktop as the given name plus .lnk.
            // Its target is fileName inside targetFileDirectory, which is also the working
            // directory.
            string shortcutLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName + ".lnk");

            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")); //Windows Script Host Shell Object
            // The COM object is activated late-bound through its CLSID and then cast to the
            // interop interface from IWshRuntimeLibrary.
            WshShell shell = (WshShell)Activator.CreateInstance(t);

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
            shortcut.Description = shortcutName;
            shortcut.WorkingDirectory = targetFileDirectory;
            shortcut.TargetPath = fileDirectory;
            shortcut.Save();
        }

        /// <summary>
        /// Returns true when there is no fonts folder, so installs without bundled fonts pass
        /// through with nothing done.
        /// </summary>
        protected bool InstallFonts() //Objeto para Instalar Fontes
        {
            var fontsDirectory = Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, Constants.FontsFileName);

            if (!Directory.Exists(fontsDirectory))
            {
                return true;
            }

            string[] fonts = Directory.GetFiles(fontsDirectory);
            string fontregistry = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

            foreach (var font in fonts)
            {
                FileInfo file = new FileInfo(font);
                string fontDestinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), file.Name);

                // A font whose file name already exists in the system Fonts folder is skipped
                // entirely, so neither the copy nor the registry entry is redone.
                if (!File.Exists(fontDestinationPath))
                {
                    File.Copy(font, fontDestinationPath);
                    // The registry value name is the font's title, read from the shell property
                    // store of the source file. The value data is the bare file name.
                    var fontTitle = (Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(font)).Properties.System.Title.Value;
                    // AddFontResource makes the copied font usable in the current session, and the
                    // registry entry written below keeps it installed across restarts.
                    AddFontResource(fontDestinationPath);

                    RegistryKey registry = null;
                    try
                    {
                        registry = Registry.LocalMachine.OpenSubKey(fontregistry, true);
                        if (registry == null)
                        {
                            throw new Exception("Mensagem do erro: Impossível instalar a fonte " + file.Name + " no Windows.");
                        }
                        registry?.SetValue(fontTitle, file.Name, RegistryValueKind.String);
                    }
                    catch (Exception ex)
                    {
                        // Processing stops at the first font that cannot be registered. Fonts
                        // handled before it stay installed, and the fonts folder is not deleted.
                        _domain.Error("Mensagem do erro: " + ex.Message);
                        return false;
                    }
                    finally
                    {
                        registry?.Dispose();
                        registry?.Close();
                    }
                }
            }

            // This line is reached only when every font has been handled; the bundled folder is
            // then removed from the install directory.
            Directory.Delete(fontsDirectory, true);
            return true;
        }

        /// <summary>
        /// Kills every running instance of each name.
        /// </summary>
        protected void StopRunningProcesses()
        {
            foreach (var process in _processes)
            {
                foreach (var pritatecProcess in Process.GetProcessesByName(process))
                {
                    // Kill returns without waiting for the process to actually exit.
                    pritatecProcess.Kill();
                }
            }
        }

        /// <summary>
        /// The util's result is read as an error message: a non-blank value fails the step at once.
        /// When it is blank, the entry is written under PritatecEnvironment.UsedRegistryKey, and a
        /// blank result from that write means success. For example, blank then blank returns true,
        /// while blank then a "Mensagem do erro" text sends that text to _domain.Error and returns
        /// false.
        /// </summary>
        protected bool UpdateProgramsAndFeatures(string guid, string name, string path)
        {
            string usedRegistryName = _pritatecUtil.UpdateUsedRegistryKey();

            if (string.IsNullOrWhiteSpace(usedRegistryName))
            {
                usedRegistryName = UpdateProgramsAndFeatures(PritatecEnvironment.UsedRegistryKey, guid, name, path);

                if (string.IsNullOrWhiteSpace(usedRegistryName))
                {
                    return true;
                }
            }

            _domain.Error(usedRegistryName);
            return false;
        }

        private void PopulateRegistryKey(RegistryKey key, string guid, string name, string path)
        {
            // The assembly at path is loaded to read its version and location, so path must name a
            // loadable .NET assembly.
            var assembly = Assembly.LoadFile(path);
            // The uninstaller is expected in a sibling Pritatec.Uninstaller folder of the
            // program's folder, and receives the guid as its argument.
            var uninstallerFileName = Path.Combine(Directory.GetParent(Path.GetDirectoryName(path))?.FullName, Constants.PritatecUninstaller, "Pritatec.Uninstaller.exe");
            var iconPath = "\"" + assembly.CodeBase.Substring(8).Replace("/", @"\\") + "\"";
            var version = assembly.GetName()?.Version?.ToString();

            key.SetValue("DisplayName", name);
            key.SetValue("ApplicationVersion", version);
            key.SetValue("Publisher", "Pritatec");
            key.SetValue("DisplayIcon", iconPath);
            key.SetValue("DisplayVersion", version);
            key.SetValue("URLInfoAbout", "https://vendor.example/");
            key.SetValue("Contact", "suporte@vendor.example");
            // The local date is written as eight digits: year, then month, then day.
            key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
            key.SetValue("UninstallString", $"{uninstallerFileName} {guid}");
        }

        /// <summary>
        /// Returns an error message, or an empty string on success. Exceptions are turned into
        /// messages instead of propagating, so the caller only has to check the string.
        /// </summary>
        private string UpdateProgramsAndFeatures(string registryKeyName, string guid, string name, string path)
        {
            RegistryKey registryKey = null;

            try
            {
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(registryKeyName, true))
                {
                    // An existing subkey for this guid is reused, so installing the same product
                    // again rewrites the same entry instead of adding a second one.
                    registryKey = root?.OpenSubKey(guid, true);
                    if (registryKey == null)
                    {
                        registryKey = root?.CreateSubKey(guid);
                    }

                    // Null here means the root key could not be opened writable, or the guid
                    // subkey could be neither opened nor created.
                    if (registryKey == null)
                    {
                        return "Mensagem do erro: Impossível registrar o " + name + " nos Programas e Recursos do Windows.";
                    }

                    using (registryKey)
                    {
                        PopulateRegistryKey(registryKey, guid, name, path);
                    }
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "Mensagem do erro: " + ex.Message;
            }
            finally
            {
                registryKey?.Close();
            }
        }

        //DLL's para instalar as fontes
        [DllImport("gdi32.dll", EntryPoint = "AddFontResource")]
        private static extern int AddFontResource(string lpszFilename);

        [DllImport("gdi32", EntryPoint = "AddFontResource")]
        public static extern int AddFontResourceA(string lpFileName);

        [DllImport("gdi32.dll", EntryPoint = "CreateScalableFontResource")]
        private static extern int CreateScalableFontResource(uint fdwHidden, string lpszFontRes, string lpszFontFile, string lpszCurrentPath);
    }
}
