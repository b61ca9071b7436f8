using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Services.InstallSteps;
using Pritatec.Setup.Core.Services.Versoes;
using Pritatec.Setup.Core.Utils;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class LocalDbInstallerTests : IClassFixture<VersionServiceFixture>
    {
        private readonly ObservableCollection<IInstallProcess> _processos = new ObservableCollection<IInstallProcess>();

        public LocalDbInstallerTests(VersionServiceFixture service)
        {
            service.ResetEnvironment();
        }

        [Fact]
        public void DownloadsTheInstallerAndRunsMsiexec()
        {
            CreateStep().Execute(CancellationToken.None);

            var processo = _processos.Single();
            Assert.True(processo.Finished, processo.ResultDescription);
            Assert.False(processo.HasError);
            Assert.True(File.Exists(Path.Combine(PritatecEnvironment.OriginDirectory, "SqlLocalDB_x64.msi")));
        }

        [Fact]
        public void WithoutServiceNorInstallerTheStepFails()
        {
            // Nothing answers at this address and the origin folder holds no installer, so the
            // step can't find an installer.
            PritatecEnvironment.UrlApiControleDeVersao = TestFiles.NowhereUrl;

            CreateStep().Execute(CancellationToken.None);

            Assert.True(_processos.Single().HasError);
            Assert.Equal("Não foi possível localizar o instalador do LocalDB.", _processos.Single().ResultDescription);
        }

        [Theory]
        [InlineData(216, "Código do erro: 216 - O Local DB não suporta a arquitetura do processador de seu computador.")]
        [InlineData(5, "Código do erro: 5")]
        public void MsiexecExitCodeIsShownWithItsMessage(int exitCode, string mensagem)
        {
            var msiexec = TestFiles.NewFolder();
            // A shell script under the name msiexec.exe exits with the given code. Making it
            // runnable with chmod ties this test to a Unix-like host.
            File.WriteAllText(Path.Combine(msiexec, "msiexec.exe"), $"#!/bin/sh\nexit {exitCode}\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{Path.Combine(msiexec, "msiexec.exe")}\"").WaitForExit();
            // An empty installer in the origin folder gives the step an .msi to hand to msiexec
            // without a download.
            File.WriteAllText(Path.Combine(PritatecEnvironment.OriginDirectory, "SqlLocalDB_x64.msi"), "");
            var path = Environment.GetEnvironmentVariable("PATH");
            // The fake's folder is put on PATH so it is found as msiexec; the finally block puts
            // the old PATH back even when the step throws.
            TestFiles.PutOnPath(msiexec);
            try
            {
                CreateStep().Execute(CancellationToken.None);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.True(_processos.Single().HasError);
            Assert.Equal(mensagem, _processos.Single().ResultDescription);
        }

        [Fact]
        public void SqlServerStepRunsTheDownloadedSetupThenStopsAtTheSaPassword()
        {
            PritatecEnvironment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The SQL Server installer details are filled before the step is built, as the LocalDB
            // ones are in CreateStep.
            new BancoDeDadosFactory(new VersionController()).CreateSqlServer();
            var step = TestFiles.CreateSteps(new ConfiguracoesDaInstalacao { InstalarSqlServer = true }, _processos).Single();

            // With no SQL Server here, the sa password change fails out of Execute.
            Assert.ThrowsAny<Exception>(() => step.Execute(CancellationToken.None));

            // The setup was downloaded, and the process is still only installing. It has no error
            // because the exception escaped Execute instead of being recorded on the process.
            Assert.True(File.Exists(Path.Combine(PritatecEnvironment.OriginDirectory, "SQLServer2014Setup.exe")));
            Assert.Equal("Instalando o SQL Server 2014...", _processos.Single().ResultDescription);
            Assert.False(_processos.Single().HasError);
        }

        private IInstallStep CreateStep()
        {
            // CreateLocalDb must come before the steps are built, because it fills the installer
            // name that the LocalDB step reads.
            new BancoDeDadosFactory(new VersionController()).CreateLocalDb();
            var configuracoes = new ConfiguracoesDaInstalacao { InstalarLocalDb = true };
            return TestFiles.CreateSteps(configuracoes, _processos).Single();
        }
    }
}
