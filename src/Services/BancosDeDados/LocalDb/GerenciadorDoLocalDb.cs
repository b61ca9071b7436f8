/*
 * Detects SQL Server LocalDB through the local machine registry; being installed also counts as
 * being configured.
 */
using Microsoft.Win32;

namespace Pritatec.Setup.Core.Services.BancosDeDados.LocalDb
{
    public class GerenciadorDoLocalDb : IGerenciadorDoBancoDeDados
    {
        public bool JaConfigurado()
        {
            return JaInstalado();
        }

        public bool JaInstalado()
        {
            // An empty machine name opens the local machine's hive.
            using (var registryKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            {
                var key = registryKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions\12.0");
                if (key != null)
                {
                    using (key)
                    {
                        var parentInstance = key.GetValue("ParentInstance", "")?.ToString().Trim();
                        // True only when the 12.0 key exists and its ParentInstance value,
                        // trimmed, is exactly MSSQL12E.LOCALDB. A missing value defaults to empty
                        // and gives false.
                        return !string.IsNullOrEmpty(parentInstance) && parentInstance == "MSSQL12E.LOCALDB";
                    }
                }
            }

            return false;
        }
    }
}
