/*
 * Tracks one downloadable installer: its tag, description and the local path where the installer
 * is saved. Every state change is published through PropertyChanged. ExecutarDownloadDoInstalador
 * first resolves a download link: BuscarUltimaVersaoPritatec finds the last version, caching it in
 * PritatecEnvironment where all instances share it. BuscarLinkDoInstalador then picks, from that
 * version's details, the entry whose Aplicativo matches Tag. A FileDownloader fetches the file
 * asynchronously, and its progress and completion handlers update the status text and the
 * JaBaixado and DownloadComErro flags. CancelarDownloadDoInstalador reaches that downloader only
 * while a download is in progress.
 */
namespace Pritatec.Setup.Core.Domain
{
    using Pritatec.Setup.Core.Domain.Interfaces;
    using Pritatec.Setup.Core.Services;
    using Pritatec.Setup.Core.Services.Interfaces;
    using Pritatec.Setup.Core.Services.Versoes;
    using Pritatec.Setup.Core.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;

    public class BancoDeDados : IBancoDeDados, INotifyPropertyChanged
    {
        private bool _contemInstanciaPritatec;
        private string _descricao;
        private string _diretorioDoInstalador;
        private bool _downloadComErro;
        /// <summary>
        /// Replaced on each download attempt and null until the first one, so cancelling before any
        /// download does nothing.
        /// </summary>
        private FileDownloader _fileDownloader;
        private bool _jaBaixado;
        private bool _jaInstalado;
        private string _linkDoInstalador;
        private bool _processando;
        private bool _selecionado;
        private string _statusDoProcessamento;
        private string _tag;
        private IVersionController _versionController;

        public event PropertyChangedEventHandler PropertyChanged;

        public BancoDeDados(IVersionController versionController, string tag, string descricao, string nomeDoInstalador)
        {
            _tag = tag;
            _descricao = descricao;
            // The installer file lives in PritatecEnvironment.OriginDirectory under the name given
            // here, and this path is also where downloads are saved.
            _diretorioDoInstalador = Path.Combine(PritatecEnvironment.OriginDirectory, nomeDoInstalador);
            _versionController = versionController;

            StatusDoProcessamento = "Baixar";
            // The chained assignment sets all four flags to false, each through its setter.
            DownloadComErro = JaInstalado = Selecionado = Processando = false;
            ContemInstanciaPritatec = false;

            // A file already present at the installer path, for example from an earlier run,
            // counts as downloaded from the start.
            JaBaixado = File.Exists(_diretorioDoInstalador);
        }

        public bool ContemInstanciaPritatec
        {
            get
            {
                return _contemInstanciaPritatec;
            }
            set
            {
                _contemInstanciaPritatec = value;
                NotifyPropertyChanged();
            }
        }

        public string Descricao
        {
            get
            {
                return _descricao;
            }
        }

        public string DiretorioDoInstalador
        {
            get
            {
                return _diretorioDoInstalador;
            }
        }

        public bool DownloadComErro
        {
            get
            {
                return _downloadComErro;
            }
            set
            {
                _downloadComErro = value;
                NotifyPropertyChanged();
            }
        }

        public bool JaBaixado
        {
            get
            {
                return _jaBaixado;
            }
            set
            {
                _jaBaixado = value;
                NotifyPropertyChanged();
            }
        }

        public bool JaInstalado
        {
            get
            {
                return _jaInstalado;
            }
            set
            {
                _jaInstalado = value;
                NotifyPropertyChanged();
            }
        }

        public bool Processando
        {
            get
            {
                return _processando;
            }
            set
            {
                _processando = value;
                NotifyPropertyChanged();
            }
        }

        public bool Selecionado
        {
            get
            {
                return _selecionado;
            }
            set
            {
                _selecionado = value;
                NotifyPropertyChanged();
            }
        }

        public string StatusDoProcessamento
        {
            get
            {
                return _statusDoProcessamento;
            }
            set
            {
                _statusDoProcessamento = value;
                NotifyPropertyChanged();
            }
        }

        public string Tag
        {
            get
            {
                return _tag;
            }
        }

        public void CancelarDownloadDoInstalador()
        {
            // Reads the field, so a cancel request outside a running attempt is ignored.
            if (!_processando) return;

            _fileDownloader?.CancelDownload();
        }

        public void ExecutarDownloadDoInstalador()
        {
            // These are set before the link lookup, which calls the version services synchronously
            // inside this method.
            Processando = true;
            StatusDoProcessamento = "Baixando...";

            if (!ValidarLinkDoInstalador())
            {
                // Setting the error flag first makes JaBaixado come out false, even if an older
                // file exists at the path.
                DownloadComErro = true;
                StatusDoProcessamento = "Baixar";
                JaBaixado = !DownloadComErro;
                Processando = false;
                return;
            }

            // A fresh downloader is built for each attempt, and the handlers are attached before
            // StartDownload so that no progress or completion event is missed.
            _fileDownloader = new FileDownloader(_linkDoInstalador, _diretorioDoInstalador);
            _fileDownloader.Client.DownloadProgressChanged += DownloadProgressChanged;
            _fileDownloader.Client.DownloadFileCompleted += DownloadFileCompleted;

            // An empty result leaves Processando true until DownloadFileCompleted resets it. A
            // non-empty result means the download did not start: it is marked as failed and the
            // status is reset here without waiting for that event.
            if (string.IsNullOrEmpty(_fileDownloader.StartDownload())) return;

            DownloadComErro = true;
            StatusDoProcessamento = "Baixar";
            JaBaixado = !DownloadComErro;
            Processando = false;
        }

        protected void NotifyPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string BuscarLinkDoInstalador()
        {
            // When no last version is cached, Id 0 is sent to the service.
            IApiResponse<List<VersaoDetalhe>> response = _versionController.GetVersionDetails(PritatecEnvironment.LastVersion?.Id ?? 0);

            // Each lookup overwrites the error flag left by BuscarUltimaVersaoPritatec.
            DownloadComErro = response.HasError;

            if (response.HasError)
                return "";

            List<VersaoDetalhe> versionsDetails = response.DeserializeResponse();

            // Yields the LinkFTP of the first detail whose Aplicativo equals Tag, null when none
            // match, and empty when the list is null or empty. ValidarLinkDoInstalador treats null
            // and empty alike as no link.
            return versionsDetails?.Count > 0
                ? versionsDetails.Where(x => x.Aplicativo.Equals(this.Tag)).Select(x => x.LinkFTP).FirstOrDefault()
                : "";
        }

        /// <summary>
        /// The last version is cached in PritatecEnvironment, so only the first call across all
        /// instances queries it.
        /// </summary>
        private bool BuscarUltimaVersaoPritatec()
        {
            if (PritatecEnvironment.LastVersion != null)
                return true;

            // The query goes through a newly created VersionController, not the one injected into
            // the constructor.
            VersionController versionController = new VersionController();

            IApiResponse<Versao> lastVersionResponse = versionController.GetLastVersion();
            // Stored only when the service answered; any non-null value stored here makes later
            // calls skip the query.
            PritatecEnvironment.LastVersion = lastVersionResponse.HasError ? null : lastVersionResponse.DeserializeResponse();

            DownloadComErro = lastVersionResponse.HasError;

            return !DownloadComErro;
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            StatusDoProcessamento = "Baixar";
            // Any non-null e.Error counts as a failure. Otherwise the file is marked as downloaded
            // and the attempt ends.
            DownloadComErro = !string.IsNullOrEmpty(e.Error?.ToString());
            JaBaixado = !DownloadComErro;
            Processando = false;
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage is an integer, so the status reads, for example, "Baixando -
            // 42%".
            StatusDoProcessamento = $"Baixando - {e.ProgressPercentage}%";
        }

        private bool ValidarLinkDoInstalador()
        {
            // Cleared first so that a failed lookup leaves no link from an earlier attempt.
            _linkDoInstalador = "";

            // The link is looked up only once a last version is known, because its Id selects the
            // details to search.
            if (BuscarUltimaVersaoPritatec())
            {
                _linkDoInstalador = BuscarLinkDoInstalador();
            }

            return !string.IsNullOrEmpty(_linkDoInstalador);
        }
    }
}
