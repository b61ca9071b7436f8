/*
 * Plain data holder that pairs a version's numeric Id with its name.
 */
using Pritatec.Setup.Core.Domain.Interfaces;

namespace Pritatec.Setup.Core.Domain
{
    public class Versao : IVersao
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
