namespace Pritatec.Setup.Core.Utils.Interfaces
{
    /// <summary>
    /// Helpers for the registry key in use.
    /// </summary>
    public interface IPritatecUtil
    {
        /// <summary>
        /// Returns the key it found, which is also stored in PritatecEnvironment.UsedRegistryKey.
        /// </summary>
        string UpdateUsedRegistryKey();
    }
}
