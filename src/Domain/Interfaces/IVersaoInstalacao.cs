/*
 * Installable app version shown in the setup, pairing a System.Version with its file path, two
 * descriptions and a bindable MaisRecente flag.
 */
using System;
using System.ComponentModel;

namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IVersaoInstalacao : INotifyPropertyChanged
    {
        Version AssemblyVersion { get; }
        string CaminhoDoArquivo { get; }
        string DescricaoDetalhada { get; }
        string DescricaoResumida { get; }
        bool MaisRecente { get; set; }
        string Versao { get; }
    }
}
