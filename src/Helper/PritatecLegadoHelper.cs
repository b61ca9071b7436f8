/*
 * Finds the legacy Pritatec.exe through the install location stored in the registry, reads its
 * assembly version, and compares it with fixed version lines. Both public checks go through
 * GetAssemblyDoPritatecLegado. It returns null when the location is blank or the file is missing,
 * and either check then returns false. Recognition matches Major, Minor and Build against 7.1.1 or
 * 7.2.1. The compatibility check also requires revision 198 or later on 7.1.1.
 */
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using System;
using System.IO;
using System.Reflection;

namespace Pritatec.Setup.Core.Helper
{
    /// <summary>
    /// Reads the legacy version from Administrativo\Pritatec.exe under the install location stored
    /// in the registry.
    /// </summary>
    public static class PritatecLegadoHelper
    {
        private static Version _versionPritatecWindows = new Version(7, 1, 1);
        /// <summary>
        /// The same 7.1.1 base with revision 198, the lowest revision on that line that counts as
        /// compatible.
        /// </summary>
        private static Version _versionPritatecWindowsComCompatibilidade = new Version(_versionPritatecWindows.Major, _versionPritatecWindows.Minor, _versionPritatecWindows.Build, 198);
        private static Version _versionPritatecWindowsComPafEcfAtualizado = new Version(7, 2, 1);
        /// <summary>
        /// The same object as the 7.2.1 version. Its Revision is -1 and is never compared, so any
        /// 7.2.1 build counts as compatible.
        /// </summary>
        private static Version _versionPritatecWindowsComPafEcfAtualizadoComCompatibilidade = _versionPritatecWindowsComPafEcfAtualizado;

        public static bool ExisteAlgumaPritatecLegadoComCompatibilidadeInstalado(IRegistroDoWindows registroDoWindows, out Version version)
        {
            // The out value stays null when no executable is found. Otherwise it holds the version
            // that was read, even when the check fails.
            version = null;
            var assembly = GetAssemblyDoPritatecLegado(registroDoWindows);

            return assembly != null && assembly.EhPritatecLegadoComCompatibilidade(out version);
        }

        public static bool ExisteAlgumaPritatecLegadoInstalado(IRegistroDoWindows registroDoWindows)
        {
            var assembly = GetAssemblyDoPritatecLegado(registroDoWindows);

            return assembly != null && assembly.EhPritatecLegado();
        }

        private static bool EhPritatecLegado(this AssemblyName assembly)
        {
            if (assembly == null) return false;
            var version = assembly.Version;

            if (version.Major == _versionPritatecWindows.Major &&
                version.Minor == _versionPritatecWindows.Minor &&
                version.Build == _versionPritatecWindows.Build)
            {
                return true;
            }

            if (version.Major == _versionPritatecWindowsComPafEcfAtualizado.Major &&
                version.Minor == _versionPritatecWindowsComPafEcfAtualizado.Minor &&
                version.Build == _versionPritatecWindowsComPafEcfAtualizado.Build)
            {
                return true;
            }

            return false;
        }

        private static bool EhPritatecLegadoComCompatibilidade(this AssemblyName assembly, out Version version)
        {
            version = null;
            if (assembly == null) return false;
            version = assembly.Version;

            if (version.Major == _versionPritatecWindowsComCompatibilidade.Major &&
                version.Minor == _versionPritatecWindowsComCompatibilidade.Minor &&
                version.Build == _versionPritatecWindowsComCompatibilidade.Build &&
                version.Revision >= _versionPritatecWindowsComCompatibilidade.Revision)
            {
                return true;
            }

            if (version.Major == _versionPritatecWindowsComPafEcfAtualizadoComCompatibilidade.Major &&
                version.Minor == _versionPritatecWindowsComPafEcfAtualizadoComCompatibilidade.Minor &&
                version.Build == _versionPritatecWindowsComPafEcfAtualizadoComCompatibilidade.Build)
            {
                return true;
            }

            return false;
        }

        private static AssemblyName GetAssemblyDoPritatecLegado(IRegistroDoWindows registroDoWindows)
        {
            var installLocation = GetInstallLocationFromRegistry(registroDoWindows);
            if (string.IsNullOrWhiteSpace(installLocation)) return null;

            // Example: the location C:\Prog gives C:\Prog\Administrativo\Pritatec.exe.
            var pritatecPath = Path.Combine(installLocation, "Administrativo", "Pritatec.exe");
            if (!File.Exists(pritatecPath)) return null;

            // Reads only the assembly identity from the file, not the code, so the caller gets the
            // version without running or loading the executable.
            return AssemblyName.GetAssemblyName(pritatecPath);
        }

        private static string GetInstallLocationFromRegistry(IRegistroDoWindows registroDoWindows)
        {
            return registroDoWindows.GetPritatecLegadoInstallLocation();
        }
    }
}
