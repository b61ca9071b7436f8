/*
 * Lets code close a view through this interface instead of through its concrete type.
 */
namespace Pritatec.Setup.Core.Views.Interfaces
{
    public interface IClosable
    {
        void Close();
    }
}
