/*
 * Helpers that set an install process's status fields together, so callers report an error, an
 * informational step or completion in one call.
 */
using Pritatec.Setup.Core.Domain.Interfaces;

namespace Pritatec.Setup.Core.Extensions
{
    public static class InstallProcessExtensions
    {
        public static void Error(this IInstallProcess installProcess, string message)
        {
            installProcess.ResultDescription = message;
            installProcess.StatusDescription = null;
            installProcess.HasError = true;
            // Error and Information both clear Finished; only Success sets it.
            installProcess.Finished = false;
        }

        public static void Information(this IInstallProcess installProcess, string message, string secondMessage = null)
        {
            installProcess.ResultDescription = message;
            installProcess.StatusDescription = secondMessage;
            installProcess.HasError = false;
            installProcess.Finished = false;
        }

        /// <summary>
        /// Leaves ResultDescription as set by the last Error or Information call, so that text is
        /// still there after finishing.
        /// </summary>
        public static void Success(this IInstallProcess installProcess)
        {
            installProcess.StatusDescription = null;
            installProcess.HasError = false;
            installProcess.Finished = true;
        }
    }
}
