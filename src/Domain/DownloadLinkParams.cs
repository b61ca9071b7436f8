/*
 * Wraps an app type as a Prism notification whose Title is its AppNameVersao, or null when no app
 * type is given.
 */
using Pritatec.Setup.Core.Utils.Interfaces;
using Prism.Interactivity.InteractionRequest;

namespace Pritatec.Setup.Core.Domain
{
    internal class DownloadLinkParams : Notification
    {
        public readonly IAppType appType;

        public DownloadLinkParams(IAppType appType)
        {
            this.appType = appType;
            this.Title = appType?.AppNameVersao;
        }
    }
}
