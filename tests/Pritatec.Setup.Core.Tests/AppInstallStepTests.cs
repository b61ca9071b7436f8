using Microsoft.Win32;
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class AppInstallStepTests
    {
        private readonly ObservableCollection<IInstallProcess> _processos = new ObservableCollection<IInstallProcess>();
        private readonly string _instalacao = TestFiles.NewFolder();

        [Fact]
        public void LojaWithAPackageThatFailsItsCheckRegistersTheInstalledExe()
        {
            TestFiles.WriteAssembly(Path.Combine(_instalacao, "Pritatec.Loja", "Pritatec.exe"), new Version(5, 6, 7, 8));
            var hotfix = Path.Combine(_instalacao, "Pritatec.Updater", "HotfixLoja", "Convidado");
            Directory.CreateDirectory(hotfix);
            File.WriteAllText(Path.Combine(hotfix, "configuracoes.xml"), "<configuracoes />");
            File.WriteAllText(Path.Combine(hotfix, "configuracoes.uni"), "hotfix");
            var pacote = Path.Combine(TestFiles.NewFolder(), "loja.7z");
            File.WriteAllText(pacote, "não é um 7z");

            var configuracoes = new ConfiguracoesDaInstalacao { DiretorioDeInstalacao = _instalacao, VersaoDeInstalacaoDoLoja = new VersaoInstalacao(new Version(5, 6, 7, 8), pacote) };
            TestFiles.CreateSteps(configuracoes, _processos).Single().Execute(CancellationToken.None);

            Assert.True(_processos.Single().Finished, _processos.Single().ResultDescription);
            Assert.False(_processos.Single().HasError);
            using (var key = Registry.LocalMachine.OpenSubKey(TestFiles.Uninstall + @"\{EAB52E12-1568-469C-A286-D074475ACD26}"))
            {
                Assert.Equal("Pritatec Loja", key.GetValue("DisplayName"));
                Assert.Equal("5.6.7.8", key.GetValue("DisplayVersion"));
            }
            Assert.Empty(Directory.GetFiles(hotfix));
            Assert.True(Directory.Exists(Path.Combine(_instalacao, "Database")));
        }

        [Fact]
        public void CaixaAndMultiSatWithoutTheirPackageEndInError()
        {
            var ausente = new VersaoInstalacao(new Version(1, 0), Path.Combine(_instalacao, "ausente.7z"));
            var configuracoes = new ConfiguracoesDaInstalacao { DiretorioDeInstalacao = _instalacao, VersaoDeInstalacaoDoCaixa = ausente, VersaoDeInstalacaoDoMultiSat = ausente };

            foreach (var step in TestFiles.CreateSteps(configuracoes, _processos))
            {
                step.Execute(CancellationToken.None);
            }

            Assert.All(_processos, x => Assert.True(x.HasError));
            Assert.Equal(new[] { "O instalador do Pritatec Caixa não foi encontrado.", "O instalador do Pritatec MultiSat não foi encontrado." }, _processos.Select(x => x.ResultDescription));
        }
    }
}
