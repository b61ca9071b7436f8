/*
 * Looks up and deletes uninstall entries in HKEY_LOCAL_MACHINE by their DisplayName, checking the
 * Uninstall key first and then its WOW6432Node view. Lookups go through a generic search that
 * returns whatever a selector reads from the first matching subkey. Deletion goes through a
 * predicate search that removes the first match recursively: subkeys first, then values, then the
 * key itself. For the _displayNamePritatecCaixa name, both the uninstall entry and the matching
 * Installer product entry are removed.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Pritatec.Setup.Core.Services.RegistrosDoWindows
{
    public class RegistroDoWindows : IRegistroDoWindows
    {
        //A chave raiz no Windows é dividida em duas versões
        //Para apagar o Pritatec completamente no Windows é preciso apagar somente uma das duas
        private const string _displayNamePritatecCaixa = "Pritatec - Frente de Caixa";
        private const string _displayNamePritatecWindows = "Pritatec";
        private const string _registryKey32Pritatec = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string _registryKey64Pritatec = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        public bool DeletePritatecCaixaLegadoRegistry()
        {
            // Because of the ||, the WOW6432Node key is searched only when nothing was deleted
            // under the first key.
            bool appDeletada = DeleteRegistryByDisplayName(_registryKey32Pritatec, _displayNamePritatecCaixa)
                || DeleteRegistryByDisplayName(_registryKey64Pritatec, _displayNamePritatecCaixa);

            // Installer products are matched on ProductName rather than DisplayName.
            bool installerDeletado = DeleteRegistry(@"SOFTWARE\Classes\Installer\Products", x => (x.GetValue("ProductName") as string) == _displayNamePritatecCaixa);

            // True only if both entries were found and removed; both deletions run either way.
            return (appDeletada && installerDeletado);
        }

        public Guid? GetPritatecCaixaLegadoGuid()
        {
            return GetGuidByDisplayName(_displayNamePritatecCaixa);
        }

        public string GetPritatecCaixaLegadoInstallLocation()
        {
            return GetInstallLocationFromDisplayName(_displayNamePritatecCaixa);
        }

        public string GetPritatecLegadoInstallLocation()
        {
            return GetInstallLocationFromDisplayName(_displayNamePritatecWindows);
        }

        public Guid? GetPritatecWindowsLegadoGuid()
        {
            return GetGuidByDisplayName(_displayNamePritatecWindows);
        }

        private bool DeleteRegistry(string registryKey, Func<RegistryKey,bool> condition)
        {
            // Opened writable because the matching subkey is deleted through this parent; a
            // missing key means there is nothing to delete.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true))
            {
                if (key == null)
                {
                    return false;
                }

                // Subkeys are opened lazily, one at a time as the loop advances, and each is
                // disposed by the using below.
                var subKeys = key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName, true));
                foreach (RegistryKey subKey in subKeys)
                {
                    using (subKey)
                    {
                        if (condition.Invoke(subKey))
                        {
                            // Only the first match is deleted; the search stops there and returns
                            // the result of that delete.
                            return DeleteSubKeyRegistry(key, subKey.Name);
                        }
                    }
                }
            }

            return false;
        }

        private bool DeleteRegistryByDisplayName(string registryKey, string displayName)
        {
            return DeleteRegistry(registryKey, x => (x.GetValue("DisplayName") as string) == displayName);
        }

        private bool DeleteSubKeyRegistry(RegistryKey key, string subKeyName)
        {
            if (!string.IsNullOrWhiteSpace(subKeyName))
            {

                // RegistryKey.Name is the full path, so the parent's prefix is cut off: parent
                // HKEY_LOCAL_MACHINE\SOFTWARE\X and child HKEY_LOCAL_MACHINE\SOFTWARE\X\{abc}
                // leave {abc}.
                string subKeyPath = subKeyName.Substring(key.Name.Length).TrimStart('\\');
                using (RegistryKey subKey = key.OpenSubKey(subKeyPath, true))
                {
                    var keysInSubKey = subKey.GetSubKeyNames().Select(keyName => subKey.OpenSubKey(keyName, true));
                    foreach (RegistryKey chave in keysInSubKey)
                    {
                        using (chave)
                        {
                            // Deletes nested subkeys depth first; a failing child stops the whole
                            // delete and returns false.
                            if (!DeleteSubKeyRegistry(subKey, chave.Name))
                            {
                                return false;
                            }
                        }
                    }

                    foreach (string valueName in subKey.GetValueNames())
                    {
                        subKey.DeleteValue(valueName);
                    }
                }

                string subKeyNameToDelete = subKeyName.Split('\\').LastOrDefault();
                // DeleteSubKey refuses a key that still has subkeys, which is why the children
                // were removed first; with throwOnMissingSubKey set to true, an absent key throws
                // ArgumentException.
                key.DeleteSubKey(subKeyNameToDelete, true);
                return true;
            }

            return false;
        }

        private Guid? GetGuidByDisplayName(string displayName)
        {
            Guid guid;
            var key = this.GetRegistryByDisplayName(displayName, x =>
            {
                string name = x.Name;
                int lastSeparator = name.LastIndexOf('\\');
                // The GUID is the last segment of the key name with the braces removed, so
                // ...\Uninstall\{guid} gives guid; a name that is not a GUID makes TryParse fail,
                // and null is returned.
                return name.Substring(lastSeparator + 1).Replace("{", "").Replace("}", "");
            });
            if (Guid.TryParse(key, out guid))
            {
                return guid;
            }

            return null;
        }

        private string GetInstallLocationFromDisplayName(string displayName)
        {
            return this.GetRegistryByDisplayName(displayName, x => x.GetValue("InstallLocation")?.ToString());
        }

        private T GetRegistryByDisplayName<T>(string displayName, Func<RegistryKey, T> func)
        {
            T result = this.GetRegistryByDisplayName<T>(_registryKey32Pritatec, displayName, func);
            // A null result means no match under the first key, so the WOW6432Node view is tried.
            if (result == null)
            {
                result = this.GetRegistryByDisplayName<T>(_registryKey64Pritatec, displayName, func);
            }

            return result;
        }

        private T GetRegistryByDisplayName<T>(string registryKey, string displayName, Func<RegistryKey, T> func)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                if (key == null)
                {
                    return default(T);
                }

                var subKeys = key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName));
                foreach (RegistryKey subKey in subKeys)
                {
                    using (subKey)
                    {
                        string subKeyDisplayName = subKey.GetValue("DisplayName") as string;
                        // Subkeys with no DisplayName, or with one that is not a string, are
                        // skipped.
                        if (!string.IsNullOrEmpty(subKeyDisplayName))
                        {
                            if (displayName == subKeyDisplayName)
                            {
                                // The selector runs before the subkey is disposed, so it can still
                                // read values from it.
                                return func.Invoke(subKey);
                            }
                        }
                    }
                }
            }

            return default(T);
        }
    }
}
