using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Caixa;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Legado;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Loja;
using Pritatec.Setup.Core.Services.InstallSteps.Pritatec.MultiSat;
using Pritatec.Setup.Core.Services.InstallSteps.LocalDb;
using Pritatec.Setup.Core.Services.InstallSteps.SqlServer;
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace Pritatec.Setup.Core.Services.InstallSteps.Factory
{
    /// <summary>
    /// Builds the ordered list of install steps from the chosen options, registering each step's
    /// progress object in the shared collection the UI watches.
    /// </summary>
    public class InstallStepFactory : IInstallStepFactory
    {
        private readonly IConfiguracoesDaInstalacao _configuracoesDaInstalacao;
        private readonly IPritatecUtil _pritatecUtil;
        private readonly PropertyChangedEventHandler _installProccessPropertyChanged;
        private readonly ObservableCollection<IInstallProcess> _installProcesses;
        private readonly IRegistroDoWindows _registroDoWindows;

        public InstallStepFactory(IConfiguracoesDaInstalacao configuracoesDaInstalacao,
                                  IPritatecUtil pritatecUtil,
                                  IRegistroDoWindows registroDoWindows,
                                  ObservableCollection<IInstallProcess> installProcesses,
                                  PropertyChangedEventHandler installProccessPropertyChanged)
        {
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _installProccessPropertyChanged = installProccessPropertyChanged;
            _installProcesses = installProcesses;
            _pritatecUtil = pritatecUtil;
            _registroDoWindows = registroDoWindows;
        }

        /// <summary>
        /// Order matters: database engines come first so the application steps that follow can use
        /// them; unselected steps come back null and are skipped.
        /// </summary>
        public List<IInstallStep> Create()
        {
            return
            new List<IInstallStep>()
                .AddIfNotNull(CreateLocalDb())
                .AddIfNotNull(CreatSqlServer())
                .AddIfNotNull(CreatePritatecLegado())
                .AddIfNotNull(CreatePritatecCaixa())
                .AddIfNotNull(CreatePritatecLoja())
                .AddIfNotNull(CreatePritatecMultiSat());
        }

        private IInstallStep CreatePritatecCaixa()
        {
            if (!_configuracoesDaInstalacao.VersaoDeInstalacaoDoCaixaSelecionada)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Pritatec Caixa");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            // Added to the shared collection at creation time, so progress entries appear in the
            // same order as the steps run.
            _installProcesses.Add(installProccess);
            return new PritatecCaixaInstallStep(installProccess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreatePritatecLegado()
        {
            // Created when the legacy install is either being migrated to LocalDB or being
            // uninstalled; both cases go through the same step.
            if (!_configuracoesDaInstalacao.MigrarOPritatecLegadoParaLocalDb && !_configuracoesDaInstalacao.DesinstalarOPritatecLegado)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Pritatec Windows");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            _installProcesses.Add(installProccess);
            return new PritatecLegadoInstallStep(installProccess, _configuracoesDaInstalacao, _pritatecUtil, _registroDoWindows);
        }

        private IInstallStep CreatePritatecLoja()
        {
            if (!_configuracoesDaInstalacao.VersaoDeInstalacaoDoLojaSelecionada)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Pritatec Loja");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            _installProcesses.Add(installProccess);
            return new PritatecLojaInstallStep(installProccess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreatePritatecMultiSat()
        {
            if (!_configuracoesDaInstalacao.VersaoDeInstalacaoDoMultiSatSelecionada)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Pritatec MultiSat");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            _installProcesses.Add(installProccess);
            return new PritatecMultiSatInstallStep(installProccess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreateLocalDb()
        {
            if (!_configuracoesDaInstalacao.InstalarLocalDb)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Local DB");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            _installProcesses.Add(installProccess);

            // The installer path is fixed from the origin directory; LocalDbInstaller downloads to
            // it when the file is absent.
            var localDbInstallerExecutable = Path.Combine(PritatecEnvironment.OriginDirectory, PritatecEnvironment.LocalDbInstallerExecutable);
            return new LocalDbInstaller(installProccess, localDbInstallerExecutable);
        }

        private IInstallStep CreatSqlServer()
        {
            if (!_configuracoesDaInstalacao.InstalarSqlServer)
            {
                return null;
            }

            InstallProcess installProccess = new InstallProcess("Sql Server");
            installProccess.PropertyChanged += _installProccessPropertyChanged;
            _installProcesses.Add(installProccess);

            var sqlServerInstallerExecutable = Path.Combine(PritatecEnvironment.OriginDirectory, PritatecEnvironment.SqlServerInstallerExecutable);
            return new SqlServerInstaller(installProccess, sqlServerInstallerExecutable);
        }
    }
}
