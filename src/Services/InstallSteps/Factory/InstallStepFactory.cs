/*
 * Builds the ordered list of install steps for this run from the flags in the installation
 * settings. Create calls one private builder per product in a fixed order: LocalDB, SQL Server,
 * legacy Pritatec, Caixa, Loja and MultiSat. A builder returns null when its option is off, so
 * only selected steps reach the list. A builder that does produce a step first creates an
 * InstallProcess, attaches the caller's PropertyChanged handler to it and appends it to the shared
 * observable collection. Whoever watches that collection therefore sees one progress entry per
 * step, in the same order as the returned list.
 */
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
    public class InstallStepFactory : IInstallStepFactory
    {
        private readonly IConfiguracoesDaInstalacao _configuracoesDaInstalacao;
        private readonly IPritatecUtil _pritatecUtil;
        /// <summary>
        /// The caller supplies this handler. It is attached to each InstallProcess created here, so
        /// the caller sees progress changes without knowing the concrete step classes.
        /// </summary>
        private readonly PropertyChangedEventHandler _installProcessPropertyChanged;
        /// <summary>
        /// The caller owns this collection and the factory adds to it. Each call to Create appends
        /// new entries and never removes old ones, so calling Create twice shows each selected
        /// product twice.
        /// </summary>
        private readonly ObservableCollection<IInstallProcess> _installProcesses;
        private readonly IRegistroDoWindows _registroDoWindows;

        public InstallStepFactory(IConfiguracoesDaInstalacao configuracoesDaInstalacao,
                                  IPritatecUtil pritatecUtil,
                                  IRegistroDoWindows registroDoWindows,
                                  ObservableCollection<IInstallProcess> installProcesses,
                                  PropertyChangedEventHandler installProcessPropertyChanged)
        {
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _installProcessPropertyChanged = installProcessPropertyChanged;
            _installProcesses = installProcesses;
            _pritatecUtil = pritatecUtil;
            _registroDoWindows = registroDoWindows;
        }

        /// <summary>
        /// The chain order is the order in which the steps are returned. Because each builder also
        /// adds to _installProcesses as a side effect, it is also the order of the progress
        /// entries. AddIfNotNull leaves out the builders that returned null.
        /// </summary>
        public List<IInstallStep> Create()
        {
            return
            new List<IInstallStep>()
                .AddIfNotNull(CreateLocalDb())
                .AddIfNotNull(CreateSqlServer())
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

            // The handler is subscribed before the entry is added to the collection, so it is
            // already attached when observers first see the entry.
            InstallProcess installProcess = new InstallProcess("Pritatec Caixa");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);
            return new PritatecCaixaInstallStep(installProcess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreatePritatecLegado()
        {
            // The legacy step is built when either migration to LocalDB or uninstalling the legacy
            // version is requested. For example, migrate=false with uninstall=true still builds
            // the step; only both false returns null.
            if (!_configuracoesDaInstalacao.MigrarOPritatecLegadoParaLocalDb && !_configuracoesDaInstalacao.DesinstalarOPritatecLegado)
            {
                return null;
            }

            // The progress entry for the legacy step shows this label, not the step's class name.
            InstallProcess installProcess = new InstallProcess("Pritatec Windows");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);
            // Of the steps built here, only the legacy step receives the Windows registry service.
            return new PritatecLegadoInstallStep(installProcess, _configuracoesDaInstalacao, _pritatecUtil, _registroDoWindows);
        }

        private IInstallStep CreatePritatecLoja()
        {
            if (!_configuracoesDaInstalacao.VersaoDeInstalacaoDoLojaSelecionada)
            {
                return null;
            }

            InstallProcess installProcess = new InstallProcess("Pritatec Loja");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);
            return new PritatecLojaInstallStep(installProcess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreatePritatecMultiSat()
        {
            if (!_configuracoesDaInstalacao.VersaoDeInstalacaoDoMultiSatSelecionada)
            {
                return null;
            }

            InstallProcess installProcess = new InstallProcess("Pritatec MultiSat");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);
            return new PritatecMultiSatInstallStep(installProcess, _configuracoesDaInstalacao, _pritatecUtil);
        }

        private IInstallStep CreateLocalDb()
        {
            if (!_configuracoesDaInstalacao.InstalarLocalDb)
            {
                return null;
            }

            InstallProcess installProcess = new InstallProcess("Local DB");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);

            // The path is fixed here from the origin directory. LocalDbInstaller checks this same
            // path before and after its download attempt.
            var localDbInstallerExecutable = Path.Combine(PritatecEnvironment.OriginDirectory, PritatecEnvironment.LocalDbInstallerExecutable);
            return new LocalDbInstaller(installProcess, localDbInstallerExecutable);
        }

        private IInstallStep CreateSqlServer()
        {
            if (!_configuracoesDaInstalacao.InstalarSqlServer)
            {
                return null;
            }

            InstallProcess installProcess = new InstallProcess("Sql Server");
            installProcess.PropertyChanged += _installProcessPropertyChanged;
            _installProcesses.Add(installProcess);

            // SqlServerInstaller checks this path the same way and downloads the setup file when
            // it is absent.
            var sqlServerInstallerExecutable = Path.Combine(PritatecEnvironment.OriginDirectory, PritatecEnvironment.SqlServerInstallerExecutable);
            return new SqlServerInstaller(installProcess, sqlServerInstallerExecutable);
        }
    }
}
