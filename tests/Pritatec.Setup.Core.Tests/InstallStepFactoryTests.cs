/*
 * Checks that InstallStepFactory.Create gives one step for each chosen item, in the fixed order
 * LocalDB, SQL Server, legacy, Caixa, Loja, MultiSat. For each step it also adds a process whose
 * name matches. This is checked once with everything chosen and once with only the legacy
 * migration and Loja chosen, which gives just those two steps.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Services.InstallSteps.LocalDb;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Caixa;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Legado;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Loja;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.MultiSat;
using Pritatec.Setup.Core.Services.InstallSteps.SqlServer;
using Pritatec.Setup.Core.Services.Versoes;
using Pritatec.Setup.Core.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class InstallStepFactoryTests
    {
        [Fact]
        public void CreateGivesTheChosenStepsInOrderWithTheirProcesses()
        {
            // PritatecEnvironment is static and shared across tests, so this test sets the values
            // it relies on before building anything.
            PritatecEnvironment.OriginDirectory = TestFiles.NewFolder();
            PritatecEnvironment.BitProcess = "x64";
            // As the start does: the factory fills the installer names that the steps read.
            var bancoDeDadosFactory = new BancoDeDadosFactory(new VersionController());
            bancoDeDadosFactory.CreateLocalDb();
            bancoDeDadosFactory.CreateSqlServer();
            // The package path doesn't need to exist, because the steps are only created here and
            // never executed.
            var versao = new VersaoInstalacao(new Version(1, 0), "pacote.7z");

            var todas = new ConfiguracoesDaInstalacao
            {
                InstalarLocalDb = true,
                InstalarSqlServer = true,
                DesinstalarOPritatecLegado = true,
                VersaoDeInstalacaoDoCaixa = versao,
                VersaoDeInstalacaoDoLoja = versao,
                VersaoDeInstalacaoDoMultiSat = versao
            };
            var processos = new ObservableCollection<IInstallProcess>();
            var steps = TestFiles.CreateSteps(todas, processos);

            Assert.Equal(new[] { typeof(LocalDbInstaller), typeof(SqlServerInstaller), typeof(PritatecLegadoInstallStep), typeof(PritatecCaixaInstallStep), typeof(PritatecLojaInstallStep), typeof(PritatecMultiSatInstallStep) }, steps.Select(x => x.GetType()));
            Assert.Equal(new[] { "Local DB", "Sql Server", "Pritatec Windows", "Pritatec Caixa", "Pritatec Loja", "Pritatec MultiSat" }, processos.Select(x => x.Name));

            // Migrating the legacy install without asking to uninstall it still gives the legacy
            // step, named "Pritatec Windows".
            var algumas = new ConfiguracoesDaInstalacao { MigrarOPritatecLegadoParaLocalDb = true, VersaoDeInstalacaoDoLoja = versao };
            // The same collection is reused, so it is cleared to make the next assertion see only
            // this build's processes.
            processos.Clear();
            steps = TestFiles.CreateSteps(algumas, processos);

            Assert.Equal(new[] { typeof(PritatecLegadoInstallStep), typeof(PritatecLojaInstallStep) }, steps.Select(x => x.GetType()));
            Assert.Equal(new[] { "Pritatec Windows", "Pritatec Loja" }, processos.Select(x => x.Name));
        }
    }
}
