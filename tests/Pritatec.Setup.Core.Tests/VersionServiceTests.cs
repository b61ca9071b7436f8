using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Services.Versoes;
using Pritatec.Setup.Core.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class VersionServiceTests : IClassFixture<VersionServiceFixture>
    {
        private readonly VersionServiceFixture _service;

        public VersionServiceTests(VersionServiceFixture service)
        {
            _service = service;
            // xUnit builds a new instance for each test but makes the fixture once, so the reset
            // here undoes a nowhere URL, an arm64 bitness or a missing folder left by an earlier
            // test.
            service.ResetEnvironment();
        }

        [Fact]
        public void VersionControllerAsksTheService()
        {
            var versionController = new VersionController();

            var ultima = versionController.GetLastVersion().DeserializeResponse();
            Assert.Equal((2, "7.3.0"), (ultima.Id, ultima.Nome));
            Assert.Equal(1, versionController.GetVersionByName("7.2.0").DeserializeResponse().Id);
            var pacotes = versionController.GetVersionDetails(2).DeserializeResponse();
            Assert.Equal(new[] { "Sql-LocalDb-x64", "Sql-LocalDb-x86", "Sql-Server-2014" }, pacotes.Select(x => x.Aplicativo));
            Assert.Equal(_service.Server.ApiUrl.Replace("api/", "arquivos/SQLServer2014Setup.exe"), pacotes[2].LinkFTP);

            // A URL where nothing listens must give a response flagged with an error rather than
            // throw.
            PritatecEnvironment.UrlApiControleDeVersao = TestFiles.NowhereUrl;
            Assert.True(versionController.GetLastVersion().HasError);
        }

        [Fact]
        public void DownloadsTheLocalDbInstallerOfTheLastVersion()
        {
            var localDb = new BancoDeDadosFactory(new VersionController()).CreateLocalDb();
            Assert.False(localDb.JaBaixado);

            localDb.ExecutarDownloadDoInstalador();
            // The download can finish after the call returns, so the test polls every 50 ms until
            // it is done, has failed, or 10 seconds have passed.
            var espera = Stopwatch.StartNew();
            while (!localDb.JaBaixado && !localDb.DownloadComErro && espera.ElapsedMilliseconds < 10000) Thread.Sleep(50);

            Assert.True(localDb.JaBaixado);
            Assert.False(localDb.DownloadComErro);
            // The saved file takes the x64 bitness from ResetEnvironment in its name and must hold
            // the same text as SqlLocalDB.msi in the working folder.
            Assert.Equal(File.ReadAllText("SqlLocalDB.msi"), File.ReadAllText(Path.Combine(PritatecEnvironment.OriginDirectory, "SqlLocalDB_x64.msi")));
        }

        [Fact]
        public void DownloadThatCannotStartEndsInError()
        {
            PritatecEnvironment.BitProcess = "arm64";
            var localDb = new BancoDeDadosFactory(new VersionController()).CreateLocalDb();

            localDb.ExecutarDownloadDoInstalador();

            // These flags are checked straight after the call with no waiting, so this failure
            // must be reported before the call returns.
            Assert.True(localDb.DownloadComErro);
            Assert.False(localDb.JaBaixado);
            Assert.False(localDb.Processando);

            // A folder that can't take the file: the download never counts as done.
            PritatecEnvironment.BitProcess = "x64";
            PritatecEnvironment.OriginDirectory = Path.Combine(TestFiles.NewFolder(), "ausente");
            localDb = new BancoDeDadosFactory(new VersionController()).CreateLocalDb();
            var baixado = false;
            // Records whether JaBaixado was ever true at any property change, so even a brief true
            // between events fails the test.
            localDb.PropertyChanged += (sender, e) => baixado |= localDb.JaBaixado;

            localDb.ExecutarDownloadDoInstalador();

            Assert.True(localDb.DownloadComErro);
            Assert.False(baixado);
        }

        [Fact]
        public void ArquivoDevOpsGivesTheUrlOfItsSettingsFile()
        {
            // ArquivoDevOps is read from a Temp folder at the root of the drive that holds the
            // test binaries. Any file already there is kept and put back in finally.
            var arquivo = Path.Combine(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory), "Temp", "arquivo_devops.xml");
            var anterior = File.Exists(arquivo) ? File.ReadAllText(arquivo) : null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
                File.WriteAllText(arquivo, "<root><conexao apiAtualizacaoUrl=\"http://versoes.test/api/\" /></root>");
                Assert.Equal("http://versoes.test/api/", new ArquivoDevOps().CarregarUrlApiControleDeVersao());

                File.Delete(arquivo);
                // A missing file must give null, not an exception.
                Assert.Null(new ArquivoDevOps().CarregarUrlApiControleDeVersao());
            }
            finally
            {
                if (anterior != null) File.WriteAllText(arquivo, anterior);
            }
        }
    }
}
