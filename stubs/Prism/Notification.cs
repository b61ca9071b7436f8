// Stand-in for Prism's Notification (Prism.Wpf), which NuGet does not serve here: only the Title
// that DownloadLinkParams sets.
namespace Prism.Interactivity.InteractionRequest
{
    public class Notification
    {
        public string Title { get; set; }
    }
}
