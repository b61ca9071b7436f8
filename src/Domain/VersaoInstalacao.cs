/*
 * Describes one installable version of a file: its version number, its file path, and whether it
 * is the most recent one. It also builds the display texts from these values. Only MaisRecente can
 * change after construction, and SetField raises PropertyChanged only when its value actually
 * differs.
 */
namespace Pritatec.Setup.Core.Domain
{
    using Pritatec.Setup.Core.Domain.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class VersaoInstalacao : IVersaoInstalacao, INotifyPropertyChanged
    {
        private Version _assemblyVersion;
        private string _caminhoDoArquivo;
        private bool _maisRecente;
        private string _versao;

        public event PropertyChangedEventHandler PropertyChanged;

        public VersaoInstalacao(Version assemblyVersion, string caminhoDoArquivo)
        {
            _assemblyVersion = assemblyVersion;
            // The text comes from Version.ToString, which lists only the components the Version
            // holds.
            _versao = assemblyVersion.ToString();
            _maisRecente = false;
            _caminhoDoArquivo = caminhoDoArquivo;
        }

        public VersaoInstalacao(string versao, bool maisRecente, string caminhoDoArquivo)
        {
            _versao = versao;
            _maisRecente = maisRecente;
            _caminhoDoArquivo = caminhoDoArquivo;
            // Parsing the text with new Version throws for text that is not of the form
            // major.minor[.build[.revision]]. For example, "2.1.0" gives AssemblyVersion 2.1.0.
            _assemblyVersion = new Version(versao);
        }

        public Version AssemblyVersion
        {
            get
            {
                return _assemblyVersion;
            }
        }

        public string CaminhoDoArquivo
        {
            get
            {
                return _caminhoDoArquivo;
            }
        }

        public string DescricaoDetalhada
        {
            get
            {
                // For example, with Versao "2.1.0" and MaisRecente true, this returns "Versão
                // 2.1.0 - mais recente".
                return this.DescricaoResumida + (_maisRecente ? " - mais recente" : "");
            }
        }

        public string DescricaoResumida
        {
            get
            {
                return "Versão " + _versao;
            }
        }

        public bool MaisRecente
        {
            get
            {
                return _maisRecente;
            }
            set
            {
                // DescricaoDetalhada depends on MaisRecente, so a change announces both.
                if (SetField(ref _maisRecente, value, "MaisRecente")) OnPropertyChanged("DescricaoDetalhada");
            }
        }

        public string Versao
        {
            get
            {
                return _versao;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed. An equal value leaves the field alone and raises
        /// nothing.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
