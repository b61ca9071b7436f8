/*
 * Installs the point-of-sale package ("Caixa"), whose archive path and version come from
 * IConfiguracoesDaInstalacao. Execute runs a fixed chain: stop processes, confirm the package file
 * exists, check and extract the 7-Zip archive into a per-version temp folder, copy it into the
 * install directory, then fonts and the Programs and Features entry, then hotfix cleanup and the
 * database folder. Any stage that returns false ends Execute without calling Success. The
 * cancellation token is kept in an inherited field so the extraction stage can read it between its
 * own steps.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using SevenZip;
using System.IO;
using System.Reflection;

namespace Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Caixa
{
    public class PritatecCaixaInstallStep : PritatecInstallStep, IInstallStep
    {
        /// <summary>
        /// Dependencies go into fields declared by PritatecInstallStep, and the process names below
        /// are stored there too; no work starts here.
        /// </summary>
        public PritatecCaixaInstallStep(IInstallProcess domain, IConfiguracoesDaInstalacao configuracoesDaInstalacao, IPritatecUtil pritatecUtil)
        {
            _domain = domain;
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _pritatecUtil = pritatecUtil;
            _processes = new[]
            {
                "PritatecUpdater",
                "PritatecPdv",
                "PritatecPdvSync",
                "Pritatec.Sync.Pdv"
            };
        }

        /// <summary>
        /// Always returns true, whatever Execute reported.
        /// </summary>
        public bool Continue()
        {
            return true;
        }

        public void Execute(System.Threading.CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;

            _domain.Information($"Instalando versão {_configuracoesDaInstalacao?.VersaoDeInstalacaoDoCaixa?.Versao}");

            // Runs before the package file is checked, so it happens even when the step then fails
            // because the installer is missing.
            StopRunningProcesses();

            if (!VerifyInstallConditions())
            {
                return;
            }

            if (!ExecuteInstallProcess())
            {
                return;
            }

            if (!InstallFonts())
            {
                return;
            }

            if (!UpdateProgramsAndFeatures())
            {
                return;
            }

            // These two calls return nothing, so they cannot end the chain; an exception from them
            // would leave Execute before Success.
            DeleteHotfixArchive();

            CreateDatabaseDirectory();

            _domain.Success();
        }

        /// <summary>
        /// Empty: this step keeps no child process for a caller to end.
        /// </summary>
        public void Kill()
        {

        }


        /// <summary>
        /// Deletes configuracoes.xml and configuracoes.uni under
        /// Pritatec.Updater\HotfixCaixa\Convidado; a file that is absent is skipped.
        /// </summary>
        private void DeleteHotfixArchive()
        {
            var caminhoXmlConfigHotfix = _configuracoesDaInstalacao.DiretorioDeInstalacao + @"\Pritatec.Updater\HotfixCaixa\Convidado\configuracoes.xml";

            if (File.Exists(caminhoXmlConfigHotfix))
            {
                File.Delete(caminhoXmlConfigHotfix);
            }

            var caminhoArquivoHotfix = _configuracoesDaInstalacao.DiretorioDeInstalacao + @"\Pritatec.Updater\HotfixCaixa\Convidado\configuracoes.uni";

            if (File.Exists(caminhoArquivoHotfix))
            {
                File.Delete(caminhoArquivoHotfix);
            }
        }

        private bool ExecuteInstallProcess()
        {
            // The native 7-Zip library is loaded from the running assembly's folder, and it must
            // be set before the extractor below is created.
            SevenZipCompressor.SetLibraryPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "7za.dll"));

            using (var extractor = new SevenZipExtractor(_configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixa.CaminhoDoArquivo))
            {
                // If the archive fails Check, nothing is extracted or copied and the step ends
                // in error.
                if (extractor.Check())
                {
                    // For version 2.5.0 this is Versao_2.5.0 under the temp path; a folder left by
                    // an earlier run is removed first so stale files are not copied along.
                    var tempPath = Path.Combine(Path.GetTempPath(), $"Versao_{_configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixa.Versao}");

                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }

                    Directory.CreateDirectory(tempPath);

                    extractor.ExtractArchive(tempPath);

                    // Cancellation is seen only after the whole archive has been extracted;
                    // extraction itself is not interrupted.
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    Copy(tempPath, _configuracoesDaInstalacao.DiretorioDeInstalacao);

                    CreateShortcut(Constants.PritatecCaixaShortcutName, Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Pdv"), Constants.PritatecCaixaExecutavel);
                }
                else
                {
                    _domain.Error("O instalador do Pritatec Caixa está corrompido.");

                    return false;
                }
            }

            // A cancel during the copy or the shortcut still yields false here, even though those
            // files are already in place.
            return !_cancellationToken.IsCancellationRequested;
        }

        private bool UpdateProgramsAndFeatures()
        {
            // Delegates to the inherited overload with the product GUID, the display name and the
            // full path of the executable under Pritatec.Pdv.
            return UpdateProgramsAndFeatures(Constants.PritatecCaixaGuid, "Pritatec Caixa", Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Pdv", Constants.PritatecCaixaExecutavel));
        }

        /// <summary>
        /// Only the existence of the package file is checked here; extractor.Check tests the
        /// archive's integrity later.
        /// </summary>
        private bool VerifyInstallConditions()
        {
            if (!File.Exists(_configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixa.CaminhoDoArquivo))
            {
                _domain.Error("O instalador do Pritatec Caixa não foi encontrado.");

                return false;
            }

            return true;
        }
    }
}
