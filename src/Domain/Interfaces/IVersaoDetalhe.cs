/*
 * One downloadable item of a Versao: its app name, FTP link and file size.
 */
namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IVersaoDetalhe
    {
        string Aplicativo { get; set; }
        int Id { get; set; }
        string LinkFTP { get; set; }
        int TamanhoArquivo { get; set; }
        Versao Versao { get; set; }
    }
}
