/*
 * Lets code show the main window through this interface instead of through its concrete type.
 */
namespace Pritatec.Setup.Core.Views.Interfaces
{
    public interface IMainWindow
    {
        void Show();
    }
}
