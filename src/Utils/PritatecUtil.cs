/*
 * Finds which Uninstall registry key can be opened for writing, trying the normal key and then its
 * WOW6432Node view, and stores the first one that works in PritatecEnvironment.UsedRegistryKey.
 * Once that value is set, later calls return at once.
 */
using Pritatec.Setup.Core.Utils.Interfaces;
using Microsoft.Win32;
using System;

namespace Pritatec.Setup.Core.Utils
{
    public class PritatecUtil : IPritatecUtil
    {
        private string[] _registryKeys;
        public PritatecUtil()
        {
            _registryKeys = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };
        }

        public string UpdateUsedRegistryKey()
        {
            var message = string.Empty;
            if (!string.IsNullOrWhiteSpace(PritatecEnvironment.UsedRegistryKey))
            {
                return message;
            }

            for (int i = 0; i < _registryKeys.Length; i++)
            {
                // The message is reset on each pass, so it is non-empty only when the last key
                // tried threw; for example, if the first key throws and the second opens, the
                // result is an empty string.
                message = string.Empty;
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_registryKeys[i], true))
                    {
                        if (key == null)
                        {
                            continue;
                        }

                        PritatecEnvironment.UsedRegistryKey = _registryKeys[i];
                        break;
                    }
                }
                catch (Exception ex)
                {
                    message = "Mensagem do erro: " + ex.Message;
                }
            }

            return message;
        }
    }
}
