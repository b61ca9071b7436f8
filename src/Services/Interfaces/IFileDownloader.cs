/*
 * Downloads files through an exposed WebClient. One overload takes a URL plus file name, format,
 * version and target folder; the other takes a link and a full file path.
 */
using System.Net;

namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IFileDownloader
    {
        WebClient Client { get; }
        string DownloadedVersionPath { get; }

        string StartDownload(string url, string fileName, string fileFormat, string version, string pathToSaveFile);

        string StartDownload(string downloadLink, string downloadedFilePath);
    }
}
