/*
 * Finds the install packages in a folder and reports their versions. Each .7z archive is
 * identified by the MD5 of its bytes. A hash already stored through IAppConfig gives the version
 * directly; otherwise the version is read from an assembly extracted from the archive and then
 * stored. An archive is therefore opened only the first time it is seen.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Services.Interfaces;
using SevenZip;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Pritatec.Setup.Core.Services
{
    public class AssemblyService : IAssemblyService
    {
        private readonly IAppConfig appConfig;

        public AssemblyService(IAppConfig appConfig)
        {
            this.appConfig = appConfig;
        }

        public string GetVersaoSetup()
        {
            string[] version = Assembly.GetEntryAssembly().GetName().Version.ToString().Split('.');
            return $"Pritatec Setup {string.Join(".", version, 0, 3)}";
        }

        public Collection<VersaoInstalacao> GetVersions(string folder, string zipFolderIdentifier, string assemblyVersionFile)
        {
            Dictionary<string, string> hashVersions = appConfig.GetAllVersions();
            var installVersions = new Collection<VersaoInstalacao>();

            // A missing folder yields an empty collection rather than an error.
            if (!Directory.Exists(folder))
            {
                return installVersions;
            }

            var appFolder = new DirectoryInfo(folder);

            foreach (FileInfo fileInfo in appFolder.GetFiles("*.7z"))
            {
                var md5 = GetMd5(fileInfo);
                if (hashVersions.ContainsKey(md5))
                {
                    var versao = new Version(hashVersions[md5]);
                    installVersions.Add(new VersaoInstalacao(versao, fileInfo.FullName));
                    continue;
                }

                VersaoInstalacao versaoInstalacao = Get7ZipInfo(fileInfo, zipFolderIdentifier, assemblyVersionFile);
                // Archives without the expected assembly are left out and not cached, so they are
                // examined again on the next call.
                if (versaoInstalacao == null)
                {
                    continue;
                }

                appConfig.SetFileVersion(md5, versaoInstalacao.Versao);
                installVersions.Add(versaoInstalacao);
            }

            return installVersions;
        }


        private VersaoInstalacao Get7ZipInfo(FileInfo fileInfo, string zipFolderIdentifier, string assemblyVersionFile)
        {
            // The 7-Zip native library is expected beside the executing assembly.
            SevenZipExtractor.SetLibraryPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "7za.dll"));

            string destinationPath = Path.Combine(Path.GetTempPath(), assemblyVersionFile);
            using (var extractor = new SevenZipExtractor(fileInfo.FullName))
            {
                using (var fs = new FileStream(destinationPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    try
                    {
                        // The entry path is the folder identifier, a backslash and the file name;
                        // with ZipFolderIdentifier and AssemblyVersionFile from AppTypeLoja that
                        // is Pritatec.Loja\Pritatec.exe. The file is written to the temp folder
                        // under that name and deleted on every exit path.
                        extractor.ExtractFile(zipFolderIdentifier + "\\" + assemblyVersionFile, fs);

                    }
                    catch (SevenZipArchiveException)
                    {
                        fs.Dispose();
                        File.Delete(destinationPath);
                        return null;
                    }
                }

                // An empty extracted file means nothing usable was written, so the archive is
                // skipped.
                if (!File.Exists(destinationPath) || new FileInfo(destinationPath).Length == 0)
                {
                    File.Delete(destinationPath);
                    return null;
                }

                var version = AssemblyName.GetAssemblyName(destinationPath).Version;

                File.Delete(destinationPath);
                return new VersaoInstalacao(version, fileInfo.FullName);
            }
        }

        private string GetMd5(FileInfo fileInfo)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileInfo.FullName))
            {
                // BitConverter gives text such as A1-B2-..., which becomes the lowercase hex key
                // a1b2... used in the config file.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}
