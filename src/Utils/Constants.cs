/*
 * Compile-time constants for the setup: the default install folder, each app's executable, GUID,
 * shortcut name and version file name, the uninstaller name, support contact, web addresses,
 * database installer names and the version archive format.
 */
namespace Pritatec.Setup.Core.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Because these are const, each value is copied into every calling assembly at build time,
        /// so changing one means rebuilding those callers too.
        /// </summary>
        public const string DefaultDirectory = @"C:\Pritatec";
        public const string FontsFileName = "Fontes";
        public const string PritatecCaixaExecutavel = "PritatecPdv.exe";
        public const string PritatecCaixaGuid = "{AFC6E936-89D0-457C-8575-25BD3E4AE208}";
        public const string PritatecCaixaShortcutName = "Pritatec Caixa";
        public const string PritatecCaixaVersionFileName = "Pritatec.Caixa";
        public const string PritatecContact = "suporte@empresa.example";
        public const string PritatecLojaExecutavel = "Pritatec.exe";
        public const string PritatecLojaGuid = "{EAB52E12-1568-469C-A286-D074475ACD26}";
        public const string PritatecLojaShortcutName = "Pritatec Loja";
        public const string PritatecLojaVersionFileName = "Pritatec.Loja";
        public const string PritatecMultiSatExecutavel = "PritatecMultiSat.exe";
        public const string PritatecMultiSatGuid = "{E6CA4DCE-21CD-44D6-B48D-E67D23E27F20}";
        public const string PritatecMultiSatShortcutName = "Pritatec MultiSat";
        public const string PritatecMultiSatVersionFileName = "Pritatec.MultiSat";
        public const string PritatecUninstaller = "Pritatec.Uninstaller";
        public const string PritatecUrl = @"https://empresa.example/";
        /// <summary>
        /// These two names match the start of the installer file names that BancoDeDadosFactory
        /// writes into PritatecEnvironment.
        /// </summary>
        public const string LocalDbInstallerName = "SqlLocalDB";
        public const string SqlServerInstallerName = "SQLServer2014Setup";
        public const string UrlApiControleDeVersaoProducao = @"http://atualizacao-automatica.empresa.example/api/";
        public const string VersionFileFormat = "7z";
    }
}
