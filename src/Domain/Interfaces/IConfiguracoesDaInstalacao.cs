/*
 * Holds the user's install choices as a bindable settings object: the target directory, which
 * database to install, how to treat the legacy install, the PontoPrincipal and PontoAdicional
 * flags, and a chosen version for each of the three apps.
 */
using System.ComponentModel;

namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IConfiguracoesDaInstalacao : INotifyPropertyChanged
    {
        bool DesinstalarOPritatecLegado { get; set; }
        string DiretorioDeInstalacao { get; set; }
        bool InstalarLocalDb { get; set; }
        bool InstalarSqlServer { get; set; }
        bool MigrarOPritatecLegadoParaLocalDb { get; set; }
        bool PontoAdicional { get; set; }
        bool PontoPrincipal { get; set; }
        IVersaoInstalacao VersaoDeInstalacaoDoCaixa { get; set; }
        /// <summary>
        /// Each of these flags is read-only, so the implementation derives it rather than having it
        /// set next to the version.
        /// </summary>
        bool VersaoDeInstalacaoDoCaixaSelecionada { get; }
        IVersaoInstalacao VersaoDeInstalacaoDoLoja { get; set; }
        bool VersaoDeInstalacaoDoLojaSelecionada { get; }
        IVersaoInstalacao VersaoDeInstalacaoDoMultiSat { get; set; }
        bool VersaoDeInstalacaoDoMultiSatSelecionada { get; }
    }
}
