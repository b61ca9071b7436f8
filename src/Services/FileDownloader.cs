/*
 * Downloads one file from a link to a local path through a WebClient, and can cancel a download
 * and remove the partial file. StartDownload reports problems as a message string, empty on
 * success, instead of throwing. CancelDownload waits briefly for the file to be released before it
 * deletes it.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Pritatec.Setup.Core.Services
{
    public class FileDownloader
    {
        private WebClient _client;
        private string _downloadedFilePath;
        private string _downloadLink;

        public FileDownloader(string downloadLink, string downloadedFilePath)
        {
            this._downloadLink = downloadLink;
            this._downloadedFilePath = downloadedFilePath;
            this._client = new WebClient();
        }

        public FileDownloader(string downloadLink, string fileName, string fileFormat, string version, string pathToSaveFile)
        {
            this._downloadLink = downloadLink;
            // For example C:\Temp, Setup, zip and 1.2.0 give C:\Temp\Setup_1.2.0.zip.
            this._downloadedFilePath = pathToSaveFile + "\\" + fileName + "_" + version + "." + fileFormat;
            this._client = new WebClient();
        }

        public WebClient Client
        {
            get
            {
                return _client;
            }
        }

        public string DownloadedFilePath
        {
            get
            {
                return _downloadedFilePath;
            }
        }

        public string DownloadLink
        {
            get
            {
                return _downloadLink;
            }
        }

        public void CancelDownload()
        {
            // Nothing is cancelled when the target file does not exist yet.
            if (!File.Exists(this._downloadedFilePath))
            {
                return;
            }

            this._client?.CancelAsync();

            // If the file is still locked after the retries, it is left in place.
            if (!IsFileDisposed(this._downloadedFilePath))
            {
                return;
            }

            File.Delete(this._downloadedFilePath);
        }

        public string StartDownload()
        {
            try
            {
                if (!Uri.TryCreate(this._downloadLink, UriKind.Absolute, out Uri downloadLink))
                {
                    return "Erro ao fazer download da nova versão: URI inválida " + this._downloadLink;
                }

                // This changes the protocol set for the whole process, not only for this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The returned task is not awaited; the existence check below runs as soon as the
                // download has been started.
                this._client.DownloadFileTaskAsync(downloadLink, this._downloadedFilePath);

                return File.Exists(this._downloadedFilePath) ?
                    ""
                    : "Não foi possível executar o download com sucesso.";
            }
            catch (Exception ex)
            {
                return "Erro ao fazer download da nova versão. Mensagem do erro: " + ex.Message;
            }
        }

        private bool IsFileDisposed(string filePath)
        {
            FileStream stream = null;

            // Up to 10 attempts 50 ms apart, about half a second in all; the file counts as
            // released once it can be opened for writing.
            for (int numTries = 0; numTries < 10; numTries++)
            {
                stream = null;

                try
                {
                    stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.Delete);
                    stream.Dispose();

                    return true;
                }
                catch (IOException)
                {
                    stream?.Dispose();
                    Thread.Sleep(50);
                }
            }

            return false;
        }
    }
}
