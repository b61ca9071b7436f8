/*
 * Queries the version-control API for versions and their details. Each method builds one GET
 * request against UrlApiControleDeVersao, adds a single query parameter and returns the response
 * unparsed, leaving the caller to deserialize it or check for errors.
 */
using Pritatec.Setup.Core.Domain;
using System.Collections.Generic;
using Pritatec.Setup.Core.Services.Interfaces;
using Pritatec.Setup.Core.Utils;

namespace Pritatec.Setup.Core.Services.Versoes
{
    public class VersionController : IVersionController
    {
        public IApiResponse<Versao> GetLastVersion()
        {
            var request = new ApiRequest<Versao>(PritatecEnvironment.UrlApiControleDeVersao, "Versao");
            // The bool is formatted as True, so the query becomes ?ultimaVersao=True.
            request.AddParameter("ultimaVersao", true);
            return request.Get();
        }

        public IApiResponse<Versao> GetVersionByName(string name)
        {
            var request = new ApiRequest<Versao>(PritatecEnvironment.UrlApiControleDeVersao,"Versao");
            request.AddParameter("nome", name);
            return request.Get();
        }

        public IApiResponse<List<VersaoDetalhe>> GetVersionDetails(int idVersao)
        {
            var request = new ApiRequest<List<VersaoDetalhe>>(PritatecEnvironment.UrlApiControleDeVersao, "Endereco");
            request.AddParameter("idVersao", idVersao);
            return request.Get();
        }
    }
}
