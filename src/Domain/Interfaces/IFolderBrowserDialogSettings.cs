/*
 * Options object passed to IDialogService.ShowFolderBrowserDialog; every property is settable.
 */
namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IFolderBrowserDialogSettings
    {
        string Description { get; set; }
        string SelectedPath { get; set; }
        bool ShowNewFolderButton { get; set; }
    }
}
