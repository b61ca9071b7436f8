using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Services.Interfaces;
using Pritatec.Setup.Core.Utils;

namespace Pritatec.Setup.Core.Domain.BancosDeDados
{
    /// <summary>
    /// Builds the two database installers offered by the setup. Each Create call also writes the
    /// installer file name into PritatecEnvironment, so a step reading that global before the
    /// matching Create call finds it unset.
    /// </summary>
    public class BancoDeDadosFactory
    {
        private readonly IVersionController _versionController;

        public BancoDeDadosFactory(IVersionController versionController)
        {
            _versionController = versionController;
        }

        public IBancoDeDados CreateLocalDb()
        {
            // With BitProcess "x64" this gives "SqlLocalDB_x64.msi", and the tag below becomes
            // "Sql-LocalDb-x64".
            PritatecEnvironment.LocalDbInstallerExecutable = $"SqlLocalDB_{PritatecEnvironment.BitProcess}.msi";

            var localDb = new BancoDeDados(_versionController,
                $"Sql-LocalDb-{PritatecEnvironment.BitProcess}",
                "Local DB",
                PritatecEnvironment.LocalDbInstallerExecutable);

            return localDb;
        }

        public IBancoDeDados CreateSqlServer()
        {
            PritatecEnvironment.SqlServerInstallerExecutable = "SQLServer2014Setup.exe";

            var sqlServer = new BancoDeDados(_versionController,
                "Sql-Server-2014",
                "Sql Server",
                PritatecEnvironment.SqlServerInstallerExecutable);

            return sqlServer;
        }
    }
}
