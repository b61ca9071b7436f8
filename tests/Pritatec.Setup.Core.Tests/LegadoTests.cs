/*
 * Fakes an installed legacy Pritatec in the local-machine registry and a temporary folder. It
 * checks, version by version, whether the install counts as compatible, and what the legacy step
 * does. With the main point chosen, the uninstall removes the Frente de Caixa folder and its keys
 * but keeps the Pritatec entry. With an incompatible version, the step ends in error.
 */
using Microsoft.Win32;
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Helper;
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class LegadoTests
    {
        /// <summary>
        /// The Frente de Caixa is faked under two keys, an uninstall entry and an installer product
        /// key, and both must be gone after the uninstall.
        /// </summary>
        private const string CaixaGuid = "{6B3E2A51-0C4D-4E8F-9A7B-2D1C5E8F3A60}";
        private const string CaixaProduct = @"SOFTWARE\Classes\Installer\Products\15A2E3B6D4C0F8E4A9B7D2C1E5F8A306";
        private readonly ObservableCollection<IInstallProcess> _processos = new ObservableCollection<IInstallProcess>();
        /// <summary>
        /// This is the install location that the fake uninstall entries point at.
        /// </summary>
        private readonly string _legado = TestFiles.NewFolder();

        [Fact]
        public void DesinstalarNoPontoPrincipalRemovesTheFrenteDeCaixa()
        {
            // This version is compatible according to the theory below, so the uninstall goes
            // ahead instead of stopping with an error.
            RegistrarPritatecWindows(new Version(7, 1, 1, 198));
            var frenteDeCaixa = Directory.CreateDirectory(Path.Combine(_legado, "Frente de Caixa")).FullName;
            // An empty file is enough, because the test only checks that the whole folder
            // disappears.
            File.WriteAllText(Path.Combine(frenteDeCaixa, "PritatecPdv.exe"), "");
            using (var key = Registry.LocalMachine.CreateSubKey(TestFiles.Uninstall + "\\" + CaixaGuid))
            {
                key.SetValue("DisplayName", "Pritatec - Frente de Caixa");
                key.SetValue("InstallLocation", _legado);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(CaixaProduct))
            {
                key.SetValue("ProductName", "Pritatec - Frente de Caixa");
                key.CreateSubKey("SourceList").SetValue("PackageName", "FrenteDeCaixa.msi");
            }

            // PontoPrincipal is what makes the step remove the Frente de Caixa.
            Executar(new ConfiguracoesDaInstalacao { DesinstalarOPritatecLegado = true, PontoPrincipal = true });

            Assert.False(Directory.Exists(frenteDeCaixa));
            Assert.Null(Registry.LocalMachine.OpenSubKey(TestFiles.Uninstall + "\\" + CaixaGuid));
            Assert.Null(Registry.LocalMachine.OpenSubKey(CaixaProduct));
            // The main Pritatec entry stays; only the Frente de Caixa is removed.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(TestFiles.Uninstall + @"\{1F0B8C2D-3E4A-4B5C-8D6E-7F8091A2B3C4}"));
        }

        [Theory]
        [InlineData("7.1.1.198", true)]
        [InlineData("7.2.1.3", true)]
        [InlineData("7.1.1.197", false)]
        public void LegacyVersionsAndTheirCompatibility(string versao, bool compativel)
        {
            RegistrarPritatecWindows(new Version(versao));
            var registroDoWindows = new RegistroDoWindows();

            Assert.True(PritatecLegadoHelper.ExisteAlgumaPritatecLegadoInstalado(registroDoWindows));
            Assert.Equal(compativel, PritatecLegadoHelper.ExisteAlgumaPritatecLegadoComCompatibilidadeInstalado(registroDoWindows, out _));
            if (!compativel)
            {
                Executar(new ConfiguracoesDaInstalacao { DesinstalarOPritatecLegado = true });
                Assert.True(_processos.Single().HasError);
                Assert.Equal($"O Pritatec Windows instalado está na versão \"{versao}\". Atualize-o para a versão mais recente.", _processos.Single().ResultDescription);
            }
        }

        private void RegistrarPritatecWindows(Version versao)
        {
            // The version is carried by an exe under Administrativo in the install location that
            // the uninstall entry names.
            TestFiles.WriteAssembly(Path.Combine(_legado, "Administrativo", "Pritatec.exe"), versao);
            using (var key = Registry.LocalMachine.CreateSubKey(TestFiles.Uninstall + @"\{1F0B8C2D-3E4A-4B5C-8D6E-7F8091A2B3C4}"))
            {
                key.SetValue("DisplayName", "Pritatec");
                key.SetValue("InstallLocation", _legado);
            }
        }

        private void Executar(ConfiguracoesDaInstalacao configuracoes)
        {
            // Single holds because the configurations used in this class give exactly one step.
            TestFiles.CreateSteps(configuracoes, _processos).Single().Execute(CancellationToken.None);
        }
    }
}
