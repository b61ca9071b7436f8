/*
 * Queries the version API for the latest version, a version by name, or the details under a
 * version id, each wrapped in an IApiResponse.
 */
using Pritatec.Setup.Core.Domain;
using System.Collections.Generic;

namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IVersionController
    {
        IApiResponse<Versao> GetLastVersion();

        IApiResponse<Versao> GetVersionByName(string name);

        IApiResponse<List<VersaoDetalhe>> GetVersionDetails(int idVersao);
    }
}
