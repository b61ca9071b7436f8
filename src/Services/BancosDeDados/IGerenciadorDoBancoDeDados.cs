/*
 * Answers whether a database is already installed and whether it is already configured.
 */
namespace Pritatec.Setup.Core.Services.BancosDeDados
{
    public interface IGerenciadorDoBancoDeDados
    {
        bool JaConfigurado();
        bool JaInstalado();
    }
}
