/*
 * Installs Pritatec MultiSat from a 7-Zip archive as one installer step and reports progress and
 * errors through the shared install process. Execute stops running MultiSat processes, then runs
 * its stages in order. Any stage can end the step early by returning false, after reporting an
 * error or on cancellation. The stages are: check that the archive exists, extract and copy it,
 * install fonts, then register in Programs and Features. Hotfix files are then deleted and the
 * database directory created before Success marks the process finished.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Services.InstallSteps;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using SevenZip;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Pritatec.Setup.Core.Services.InstallSteps.Pritatec.MultiSat
{
    public class PritatecMultiSatInstallStep : PritatecInstallStep, IInstallStep
    {
        public PritatecMultiSatInstallStep(IInstallProcess domain, IConfiguracoesDaInstalacao configuracoesDaInstalacao, IPritatecUtil pritatecUtil)
        {
            _domain = domain;
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _pritatecUtil = pritatecUtil;
            _processes = new[] { "Pritatec.MultiSat" };
        }

        public bool Continue()
        {
            return true;
        }

        public void Execute(CancellationToken cancellationToken)
        {
            // Stored so the later stages can check for cancellation between steps.
            _cancellationToken = cancellationToken;

            // Null-conditional access still builds the message when the settings or the version
            // entry are missing; the version then prints as empty.
            _domain.Information($"Instalando versão {_configuracoesDaInstalacao?.VersaoDeInstalacaoDoMultiSat?.Versao}");

            // Runs before the file check, so running processes are stopped even if the installer
            // archive later turns out to be missing.
            StopRunningProcesses();

            if (!VerifyInstallConditions()) return;
            if (!ExecuteInstallProcess()) return;
            if (!InstallFonts()) return;
            if (!UpdateProgramsAndFeatures()) return;
            // These last two run without a result check. An early return above skips them along
            // with Success, so Finished is left unset.
            DeleteHotfixArchive();
            CreateDatabaseDirectory();

            _domain.Success();
        }

        public void Kill()
        {
        }

        private void DeleteHotfixArchive()
        {
            // Removes configuracoes.xml and configuracoes.uni under
            // Pritatec.Updater\HotfixMultiSat\Convidado in the install directory; files that are
            // absent are skipped.
            var filePath = $"{_configuracoesDaInstalacao.DiretorioDeInstalacao}\\Pritatec.Updater\\HotfixMultiSat\\Convidado\\configuracoes.xml";
            if (File.Exists(filePath))
                File.Delete(filePath);

            filePath = $"{_configuracoesDaInstalacao.DiretorioDeInstalacao}\\Pritatec.Updater\\HotfixMultiSat\\Convidado\\configuracoes.uni";
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        private bool ExecuteInstallProcess()
        {
            var sevenZipDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The native 7-Zip library is loaded from the folder that holds this assembly.
            SevenZipExtractor.SetLibraryPath(Path.Combine(sevenZipDirectory, "7za.dll"));

            using (var extractor = new SevenZipExtractor(_configuracoesDaInstalacao.VersaoDeInstalacaoDoMultiSat.CaminhoDoArquivo))
            {
                // Check tests the archive's integrity. A failing archive is reported as corrupted
                // and ends the step.
                if (extractor.Check())
                {
                    // Example: version 3.2 extracts to the temp folder Versao_3.2. A folder left
                    // from an earlier run is deleted first so its old files are not copied.
                    var tempPath = Path.Combine(Path.GetTempPath(), "Versao_" + _configuracoesDaInstalacao.VersaoDeInstalacaoDoMultiSat.Versao);

                    if (Directory.Exists(tempPath))
                        Directory.Delete(tempPath, true);

                    Directory.CreateDirectory(tempPath);

                    extractor.ExtractArchive(tempPath);

                    // Cancellation is checked only after extraction finishes; when it is
                    // requested, the copy and the shortcut are skipped.
                    if (_cancellationToken.IsCancellationRequested) return false;

                    Copy(tempPath, _configuracoesDaInstalacao.DiretorioDeInstalacao);
                    CreateShortcut(Constants.PritatecMultiSatShortcutName, Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.MultiSat"), Constants.PritatecMultiSatExecutavel);
                }
                else
                {
                    _domain.Error("O instalador do Pritatec MultiSat está corrompido.");
                    return false;
                }
            }

            // Also returns false if cancellation arrives during the copy or shortcut creation,
            // which stops Execute before fonts are installed.
            return _cancellationToken.IsCancellationRequested == false;
        }

        private bool UpdateProgramsAndFeatures()
        {
            // Registers the entry under the MultiSat GUID with the installed executable's path,
            // through the inherited overload.
            return UpdateProgramsAndFeatures(
                Constants.PritatecMultiSatGuid,
                "Pritatec MultiSat",
                Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.MultiSat", Constants.PritatecMultiSatExecutavel));
        }

        private bool VerifyInstallConditions()
        {
            // A missing archive reports an error and returns false, so Execute ends before
            // anything is extracted.
            if (!File.Exists(_configuracoesDaInstalacao.VersaoDeInstalacaoDoMultiSat.CaminhoDoArquivo))
            {
                _domain.Error("O instalador do Pritatec MultiSat não foi encontrado.");
                return false;
            }

            return true;
        }
    }
}
