/*
 * Plain data record for a downloadable version: the application, Id, FTP link, file size and its
 * Versao.
 */
using Pritatec.Setup.Core.Domain.Interfaces;

namespace Pritatec.Setup.Core.Domain
{
    public class VersaoDetalhe : IVersaoDetalhe
    {
        public string Aplicativo { get; set; }

        public int Id { get; set; }

        public string LinkFTP { get; set; }

        public int TamanhoArquivo { get; set; }

        public Versao Versao { get; set; }
    }
}
