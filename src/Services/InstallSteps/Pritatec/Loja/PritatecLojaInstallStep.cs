/*
 * Installs the store application from a 7-Zip archive into the configured installation directory
 * as one step of a shared install process. Execute first stops running processes, then runs the
 * file check, extraction and copy, font install and Programs and Features registration in that
 * order, stopping at the first one that returns false. Only after all of them succeed does it
 * delete the hotfix configuration files, create the database directory and report success. The
 * cancellation token is kept in a field so the extraction path can check it.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using Microsoft.Win32;
using SevenZip;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Loja
{
    public class PritatecLojaInstallStep : PritatecInstallStep, IInstallStep
    {
        public PritatecLojaInstallStep(IInstallProcess domain, IConfiguracoesDaInstalacao configuracoesDaInstalacao, IPritatecUtil pritatecUtil)
        {
            _domain = domain;
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _pritatecUtil = pritatecUtil;
            _processes = new[] { "PritatecUpdater", "Pritatec", "Pritatec.Sync.Loja" };
        }

        public bool Continue()
        {
            // True while no step sharing this process object has recorded an error.
            return !_domain.HasError;
        }

        public void Execute(CancellationToken cancellationToken)
        {
            // Stored so ExecuteInstallProcess can check for cancellation after extraction, which
            // happens outside this method.
            _cancellationToken = cancellationToken;
            _domain.Information($"Instalando versão {_configuracoesDaInstalacao?.VersaoDeInstalacaoDoLoja?.Versao}");
            StopRunningProcesses();
            // A false from a guard ends the step without reporting success. Cancellation returns
            // false without recording any error.
            if (!VerifyInstallConditions()) return;
            if (!ExecuteInstallProcess()) return;
            if (!InstallFonts()) return;
            if (!UpdateProgramsAndFeatures()) return;
            DeleteHotfixArchive();
            CreateDatabaseDirectory();
            _domain.Success();
        }

        public void Kill()
        {

        }

        private void DeleteDirectory(string directory)
        {
            // Deletes recursively, and does nothing when the folder is absent.
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }

        private void DeleteHotfixArchive()
        {
            // The .xml and .uni files in the guest hotfix folder are each removed only if present,
            // so a missing file is not an error.
            string hotfixConfigurations = _configuracoesDaInstalacao.DiretorioDeInstalacao + @"\Pritatec.Updater\HotfixLoja\Convidado\configuracoes.xml";
            if (File.Exists(hotfixConfigurations)) File.Delete(hotfixConfigurations);
            string hotfixConfigurationsUni = _configuracoesDaInstalacao.DiretorioDeInstalacao + @"\Pritatec.Updater\HotfixLoja\Convidado\configuracoes.uni";
            if (File.Exists(hotfixConfigurationsUni)) File.Delete(hotfixConfigurationsUni);
        }

        private bool ExecuteInstallProcess()
        {
            //Caminho completo do 7za.dll
            string fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "7za.dll");
            // The 7za.dll beside the running assembly must be registered before the extractor is
            // constructed.
            SevenZipBase.SetLibraryPath(fullPath);
            using (SevenZipExtractor extractor = new SevenZipExtractor(_configuracoesDaInstalacao.VersaoDeInstalacaoDoLoja.CaminhoDoArquivo))
            {
                // If the archive fails the check nothing is extracted or copied, and the step
                // ends in error before fonts and registration.
                if (extractor.Check())
                {
                    // The temp folder is named per version, so version 2.5 extracts to
                    // %TEMP%\Versao_2.5. It is wiped first so leftovers from an earlier run are
                    // not copied.
                    string targetDirectory = Path.Combine(Path.GetTempPath(), $@"Versao_{_configuracoesDaInstalacao.VersaoDeInstalacaoDoLoja.Versao}");
                    if (Directory.Exists(targetDirectory)) Directory.Delete(targetDirectory, true);
                    Directory.CreateDirectory(targetDirectory);
                    extractor.ExtractArchive(targetDirectory);
                    // Cancellation is only noticed after the whole archive is extracted. Returning
                    // here leaves the installation directory untouched.
                    if (_cancellationToken.IsCancellationRequested) return false;
                    Copy(targetDirectory, _configuracoesDaInstalacao.DiretorioDeInstalacao);
                    // Pruning runs after the copy so it removes freshly copied folders.
                    if (_configuracoesDaInstalacao.PontoAdicional) RemoverArquivosNaoUtilizadosNoPontoAdicional();
                    CreateShortcut(Constants.PritatecLojaShortcutName, Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Loja"), Constants.PritatecLojaExecutavel);
                }
                else
                {
                    _domain.Error("O instalador do Pritatec Loja está corrompido.");
                    return false;
                }
            }
            // Cancellation during the copy or the shortcut creation still stops the step before
            // fonts and registration.
            return !_cancellationToken.IsCancellationRequested;
        }

        private void RemoverArquivosNaoUtilizadosNoPontoAdicional()
        {
            string pritatecUpdater = Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Updater");
            string pritatecSyncLoja = Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Sync.Loja");
            // On an additional point the sync folder is always removed.
            DeleteDirectory(pritatecSyncLoja);
            // The updater is kept, with its Database folder emptied except for the two listed
            // backups, when the Caixa version is selected or already registered. Otherwise the
            // whole updater folder is deleted. GetFiles throws if the Database folder does not
            // exist.
            if (_configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixaSelecionada || VerifyIfPritatecCaixaIsAlreadyInstalled())
            {
                var backupsToBeKept = new string[] { "PritatecPdv.bak", "Unife.bak" };
                var di = new DirectoryInfo(Path.Combine(pritatecUpdater, "Database"));
                foreach (FileInfo fileInfo in di.GetFiles())
                {
                    if (!backupsToBeKept.Contains(fileInfo.Name)) File.Delete(fileInfo.FullName);
                }
            }
            else DeleteDirectory(pritatecUpdater);
        }


        private bool UpdateProgramsAndFeatures()
        {
            return UpdateProgramsAndFeatures(Constants.PritatecLojaGuid, "Pritatec Loja", Path.Combine(_configuracoesDaInstalacao.DiretorioDeInstalacao, "Pritatec.Loja", Constants.PritatecLojaExecutavel));
        }


        private bool VerifyIfPritatecCaixaIsAlreadyInstalled()
        {
            // Refreshes PritatecEnvironment.UsedRegistryKey before it is read below.
            _pritatecUtil.UpdateUsedRegistryKey();
            try
            {
                // The keys are opened writable. Any exception, such as a lack of rights to write
                // under HKLM, is swallowed and counts as not installed.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PritatecEnvironment.UsedRegistryKey, true))
                using (RegistryKey caixa = key?.OpenSubKey(Constants.PritatecCaixaGuid, true))
                    return caixa != null;
            }
            catch
            {
            }
            return false;
        }
        private bool VerifyInstallConditions()
        {
            // Only existence is checked here. Archive integrity is checked later by
            // extractor.Check.
            if (!File.Exists(_configuracoesDaInstalacao.VersaoDeInstalacaoDoLoja.CaminhoDoArquivo))
            {
                _domain.Error("O instalador do Pritatec Loja não foi encontrado.");
                return false;
            }
            return true;
        }
    }
}
