/*
 * Produces the list of IInstallStep objects for an installation run.
 */
using System.Collections.Generic;

namespace Pritatec.Setup.Core.Services.InstallSteps.Factory
{
    public interface IInstallStepFactory
    {
        List<IInstallStep> Create();
    }
}
