/*
 * Shows three kinds of modal dialog and returns their result: the Win32 open-file dialog, the
 * Windows Forms folder browser and the WPF message box.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Services.Interfaces;
using Prism.Regions;
using System.Windows;
using Unity;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using Microsoft.Win32;

namespace Pritatec.Setup.Core.Services
{
    public class DialogService : IDialogService
    {
        private readonly IUnityContainer _container;

        public DialogService(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
        }

        string IDialogService.ShowFileBrowserDialog(string filter)
        {
            var dialog = new OpenFileDialog
            {
                Filter = filter
            };
            dialog.ShowDialog();
            // FileName is an empty string when the user cancels, so callers test for an empty
            // string rather than null.
            return dialog.FileName;

        }

        public bool? ShowFolderBrowserDialog(IFolderBrowserDialogSettings settings)
        {
            var dialog = new FolderBrowserDialog();
            dialog.Description = settings.Description;
            dialog.SelectedPath = settings.SelectedPath;
            dialog.ShowNewFolderButton = settings.ShowNewFolderButton;

            var dialogResult = dialog.ShowDialog();
            // The chosen path is written back into settings whichever button was pressed. The
            // return value is true only for OK, so callers check it before using the path.
            settings.SelectedPath = dialog.SelectedPath;

            return dialogResult == DialogResult.OK;
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);

        }

    }
}
