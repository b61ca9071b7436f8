/*
 * Holds the user's installation choices: the target directory, the database options, legacy
 * uninstall or migration, main or additional point, and the chosen version for Caixa, Loja and
 * MultiSat. It is a plain bindable model. Each setter returns early when the new value equals the
 * current one, so PropertyChanged fires only on real changes. The three version setters also
 * derive matching read-only "Selecionada" flags, which are true exactly when a version is set.
 */
namespace Pritatec.Setup.Core.Domain
{
    using Pritatec.Setup.Core.Domain.Interfaces;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class ConfiguracoesDaInstalacao : IConfiguracoesDaInstalacao, INotifyPropertyChanged
    {
        private bool _desinstalarOPritatecLegado;
        private string _diretorioDeInstalacao;
        private bool _instalarLocalDb;
        private bool _instalarSqlServer;
        private bool _migrarOPritatecLegadoParaLocalDb;
        private bool _pontoAdicional;
        private bool _pontoPrincipal;
        private IVersaoInstalacao _versaoDeInstalacaoDoCaixa;
        private bool _versaoDeInstalacaoDoCaixaSelecionada;
        private IVersaoInstalacao _versaoDeInstalacaoDoLoja;
        private bool _versaoDeInstalacaoDoLojaSelecionada;
        private IVersaoInstalacao _versaoDeInstalacaoDoMultiSat;
        private bool _versaoDeInstalacaoDoMultiSatSelecionada;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConfiguracoesDaInstalacao()
        {
            // The fields not assigned here keep their defaults, false and null, which gives the
            // same result.
            _instalarSqlServer = _pontoAdicional = _pontoPrincipal = false;
            _versaoDeInstalacaoDoMultiSat = _versaoDeInstalacaoDoCaixa = _versaoDeInstalacaoDoLoja = null;
        }

        public bool DesinstalarOPritatecLegado
        {
            get
            {
                return _desinstalarOPritatecLegado;
            }
            set
            {
                if (_desinstalarOPritatecLegado == value) return;

                _desinstalarOPritatecLegado = value;

                NotifyPropertyChanged();
            }
        }

        public string DiretorioDeInstalacao
        {
            get
            {
                return _diretorioDeInstalacao;
            }
            set
            {
                // String == compares by value, so assigning an equal path raises no notification.
                if (_diretorioDeInstalacao == value) return;

                _diretorioDeInstalacao = value;

                NotifyPropertyChanged();
            }
        }

        public bool InstalarLocalDb
        {
            get
            {
                return _instalarLocalDb;
            }
            set
            {
                if (_instalarLocalDb == value) return;

                _instalarLocalDb = value;

                NotifyPropertyChanged();
            }
        }

        public bool InstalarSqlServer
        {
            get
            {
                return _instalarSqlServer;
            }
            set
            {
                if (_instalarSqlServer == value) return;

                _instalarSqlServer = value;

                NotifyPropertyChanged();
            }
        }

        public bool MigrarOPritatecLegadoParaLocalDb
        {
            get
            {
                return _migrarOPritatecLegadoParaLocalDb;
            }
            set
            {
                if (_migrarOPritatecLegadoParaLocalDb == value) return;

                _migrarOPritatecLegadoParaLocalDb = value;

                NotifyPropertyChanged();
            }
        }

        public bool PontoAdicional
        {
            get
            {
                return _pontoAdicional;
            }
            set
            {
                if (_pontoAdicional == value) return;

                _pontoAdicional = value;

                NotifyPropertyChanged();
            }
        }

        public bool PontoPrincipal
        {
            get
            {
                return _pontoPrincipal;
            }
            set
            {
                if (_pontoPrincipal == value) return;

                _pontoPrincipal = value;

                NotifyPropertyChanged();
            }
        }

        public IVersaoInstalacao VersaoDeInstalacaoDoCaixa
        {
            get
            {
                return _versaoDeInstalacaoDoCaixa;
            }
            set
            {
                // With interface-typed operands, == compares references, so a different instance
                // carrying the same version still counts as a change.
                if (_versaoDeInstalacaoDoCaixa == value) return;

                _versaoDeInstalacaoDoCaixa = value;
                // The flag follows the version: null gives false, and any instance gives true. It
                // has no setter and changes only here.
                _versaoDeInstalacaoDoCaixaSelecionada = _versaoDeInstalacaoDoCaixa != null;

                // Only the name VersaoDeInstalacaoDoCaixa is raised here, and
                // VersaoDeInstalacaoDoCaixaSelecionada gets no notification of its own.
                NotifyPropertyChanged();
            }
        }
        public bool VersaoDeInstalacaoDoCaixaSelecionada
        {
            get
            {
                return _versaoDeInstalacaoDoCaixaSelecionada;
            }
        }

        public IVersaoInstalacao VersaoDeInstalacaoDoLoja
        {
            get
            {
                return _versaoDeInstalacaoDoLoja;
            }
            set
            {
                if (_versaoDeInstalacaoDoLoja == value) return;

                _versaoDeInstalacaoDoLoja = value;
                // Same rule as for Caixa: the flag is true exactly when a Loja version is set.
                _versaoDeInstalacaoDoLojaSelecionada = _versaoDeInstalacaoDoLoja != null;

                // The flag changes here without a PropertyChanged event carrying its own name.
                NotifyPropertyChanged();
            }
        }

        public bool VersaoDeInstalacaoDoLojaSelecionada
        {
            get
            {
                return _versaoDeInstalacaoDoLojaSelecionada;
            }
        }

        public IVersaoInstalacao VersaoDeInstalacaoDoMultiSat
        {
            get
            {
                return _versaoDeInstalacaoDoMultiSat;
            }
            set
            {
                if (_versaoDeInstalacaoDoMultiSat == value) return;

                _versaoDeInstalacaoDoMultiSat = value;
                // Same rule as for Caixa: the flag is true exactly when a MultiSat version is set.
                _versaoDeInstalacaoDoMultiSatSelecionada = _versaoDeInstalacaoDoMultiSat != null;

                // The flag changes here without a PropertyChanged event carrying its own name.
                NotifyPropertyChanged();
            }
        }

        public bool VersaoDeInstalacaoDoMultiSatSelecionada
        {
            get
            {
                return _versaoDeInstalacaoDoMultiSatSelecionada;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
