/*
 * Process-wide mutable static state shared by the setup's classes. Every field stays null until
 * some code assigns it, so readers depend on call order.
 */
using Pritatec.Setup.Core.Domain;
using System.Collections.Generic;

namespace Pritatec.Setup.Core.Utils
{
    public static class PritatecEnvironment
    {
        public static string BitProcess;
        public static string CurrentDirectory;
        public static string DatabaseDirectory;
        public static List<VersaoDetalhe> detalhesVersao;
        public static Versao LastVersion;
        /// <summary>
        /// Set by BancoDeDadosFactory.CreateLocalDb; for a BitProcess of "64", for example, it
        /// becomes SqlLocalDB_64.msi.
        /// </summary>
        public static string LocalDbInstallerExecutable;
        public static string OriginDirectory;
        public static string SqlServerInstallerExecutable;
        public static string UrlApiControleDeVersao;
        public static string UsedRegistryKey;
    }
}
