/*
 * Stores version strings keyed by file hash, with a lookup, a setter and a dump of every pair.
 */
using System.Collections.Generic;

namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IAppConfig
    {
        Dictionary<string, string> GetAllVersions();

        string GetFileVersion(string fileHash);

        void SetFileVersion(string fileHash, string fileVersion);
    }
}
