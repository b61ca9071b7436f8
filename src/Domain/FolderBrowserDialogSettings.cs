/*
 * Mutable holder for a folder-browser dialog's description, starting path and whether a new-folder
 * button is shown.
 */
using Pritatec.Setup.Core.Domain.Interfaces;

namespace Pritatec.Setup.Core.Domain
{
    public class FolderBrowserDialogSettings : IFolderBrowserDialogSettings
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
    }
}
