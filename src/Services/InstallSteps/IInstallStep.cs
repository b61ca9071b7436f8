/*
 * One install step: executed with cancellation, asked whether to continue, or killed.
 */
using System.Threading;

namespace Pritatec.Setup.Core.Services.InstallSteps
{
    public interface IInstallStep
    {
        bool Continue();

        void Execute(CancellationToken cancellationToken);

        void Kill();
    }
}
