/*
 * Wraps the WPF file-browser, folder-browser and message-box dialogs behind an interface, so
 * callers never touch dialog classes directly.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using System.Windows;

namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IDialogService
    {
        string ShowFileBrowserDialog(string filter);

        bool? ShowFolderBrowserDialog(IFolderBrowserDialogSettings settings);

        /// <summary>
        /// The defaults give a bare message box: an empty caption, an OK button, no icon and no
        /// default result.
        /// </summary>
        MessageBoxResult ShowMessageBox(
            string messageBoxText,
            string caption = "",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None);
    }
}
