/*
 * Describes one database installer offered by the setup. It carries bindable flags for download,
 * install and selection state, status text, and calls to start or cancel downloading its
 * installer.
 */
using System.ComponentModel;

namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IBancoDeDados : INotifyPropertyChanged
    {
        bool ContemInstanciaPritatec { get; set; }
        string Descricao { get; }
        string DiretorioDoInstalador { get; }
        bool DownloadComErro { get; set; }
        bool JaBaixado { get; set; }
        bool JaInstalado { get; set; }
        bool Processando { get; set; }
        bool Selecionado { get; set; }
        string StatusDoProcessamento { get; set; }
        string Tag { get; }

        void CancelarDownloadDoInstalador();
        void ExecutarDownloadDoInstalador();
    }
}
