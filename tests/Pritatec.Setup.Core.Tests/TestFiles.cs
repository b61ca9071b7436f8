using Microsoft.Win32;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Services.InstallSteps;
using Pritatec.Setup.Core.Services.InstallSteps.Factory;
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using Pritatec.Setup.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

// The tests share PritatecEnvironment's static fields and the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pritatec.Setup.Core.Tests
{
    /// <summary>
    /// What the tests make: a registry and folders of their own, .NET assemblies of a given
    /// version, 7z packages made with p7zip's 7z, and the install steps.
    /// </summary>
    internal static class TestFiles
    {
        public const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        static TestFiles()
        {
            // The tests write to a registry of their own, seeded as Windows has it, and find the
            // msiexec stand-in on PATH.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            Registry.LocalMachine.CreateSubKey(Uninstall).Dispose();
            PutOnPath(Path.Combine(RepoFolder, "stubs", "msiexec"));
        }

        public static readonly string RepoFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        /// <summary>
        /// An address on this machine where nothing listens.
        /// </summary>
        public static string NowhereUrl => $"http://127.0.0.1:{FreePort()}/api/";

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Puts folder first on PATH, where Process.Start looks for msiexec.exe.
        /// </summary>
        public static void PutOnPath(string folder)
        {
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// The steps for the choices made, built as the start builds them.
        /// </summary>
        public static List<IInstallStep> CreateSteps(IConfiguracoesDaInstalacao configuracoes, ObservableCollection<IInstallProcess> processos)
        {
            return new InstallStepFactory(configuracoes, new PritatecUtil(), new RegistroDoWindows(), processos, null).Create();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pritatec-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteAssembly(string path, Version version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(path)) { Version = version };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(path));
            builder.DefineDynamicModule(name.Name, Path.GetFileName(path));
            builder.Save(Path.GetFileName(path));
            return path;
        }

        /// <summary>
        /// Packs the given paths, relative to folder, into archive with 7z.
        /// </summary>
        public static string Write7z(string archive, string folder, params string[] paths)
        {
            var process = Process.Start(new ProcessStartInfo("7z", $"a \"{archive}\" {string.Join(" ", paths)}")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) throw new InvalidOperationException("7z failed for " + archive);
            return archive;
        }
    }
}
