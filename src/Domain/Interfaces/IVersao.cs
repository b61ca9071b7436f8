/*
 * Version record identified by a numeric Id and a Nome.
 */
namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IVersao
    {
        int Id { get; set; }
        string Nome { get; set; }
    }
}
