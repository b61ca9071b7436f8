/*
 * Builds app install steps for packages that can't be used and checks that every step ends in
 * error with its own message. For a corrupted package, it also checks that none of the apps'
 * uninstall keys appears in the registry. Each test gets a fresh installation folder and process
 * list, and the steps come from TestFiles.CreateSteps.
 */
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
        public void AppsWithAPackageThatFailsItsCheckEndInErrorAndRegisterNothing()
        {
            TestFiles.WriteAssembly(Path.Combine(_instalacao, "Pritatec.Loja", "Pritatec.exe"), new Version(5, 6, 7, 8));
            var pacote = Path.Combine(TestFiles.NewFolder(), "pacote.7z");
            // The file is text under a .7z name, so it fails the package check, which each step
            // reports as a corrupted installer.
            File.WriteAllText(pacote, "não é um 7z");
            // One VersaoInstalacao is shared by all three apps, so all three steps meet the same
            // broken package.
            var versao = new VersaoInstalacao(new Version(5, 6, 7, 8), pacote);

            var configuracoes = new ConfiguracoesDaInstalacao { DiretorioDeInstalacao = _instalacao, VersaoDeInstalacaoDoCaixa = versao, VersaoDeInstalacaoDoLoja = versao, VersaoDeInstalacaoDoMultiSat = versao };
            foreach (var step in TestFiles.CreateSteps(configuracoes, _processos))
            {
                step.Execute(CancellationToken.None);
            }

            // There is one process per chosen app, and they come in the order Caixa, Loja,
            // MultiSat.
            Assert.Equal(new[] { "Caixa", "Loja", "MultiSat" }.Select(x => $"O instalador do Pritatec {x} está corrompido."), _processos.Select(x => x.ResultDescription));
            Assert.All(_processos, x => Assert.True(x.HasError));
            using (var key = Registry.LocalMachine.OpenSubKey(TestFiles.Uninstall))
            {
                Assert.Empty(key.GetSubKeyNames().Intersect(new[] { "{AFC6E936-89D0-457C-8575-25BD3E4AE208}", "{EAB52E12-1568-469C-A286-D074475ACD26}", "{E6CA4DCE-21CD-44D6-B48D-E67D23E27F20}" }));
            }
        }

        [Fact]
        public void CaixaAndMultiSatWithoutTheirPackageEndInError()
        {
            // Nothing is ever written at this path, so the package is missing instead of
            // corrupted.
            var ausente = new VersaoInstalacao(new Version(1, 0), Path.Combine(_instalacao, "ausente.7z"));
            // Loja is left unset, so only two steps and two processes result.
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
