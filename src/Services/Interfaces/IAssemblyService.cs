/*
 * Reports the setup's own version and lists the installable versions found in a folder, using a
 * zip folder identifier and an assembly version file name.
 */
using Pritatec.Setup.Core.Domain;
using System.Collections.ObjectModel;

namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IAssemblyService
    {
        string GetVersaoSetup();

        Collection<VersaoInstalacao> GetVersions(string folder, string zipFolderIdentifier, string assemblyVersionFile);
    }
}
