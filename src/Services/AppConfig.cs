/*
 * Keeps a lasting map from archive hash to version number in the appSettings section of a separate
 * configuration file, fileHashesConfig.xml, which the constructor opens once. Reads come from the
 * loaded settings, and each write saves the file and refreshes the section.
 */
using Pritatec.Setup.Core.Services.Interfaces;
using System.Collections.Generic;
using System.Configuration;

namespace Pritatec.Setup.Core.Services
{
    internal class AppConfig : IAppConfig
    {
        private readonly Configuration hashesConfig;

        public AppConfig()
        {
            var configMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = "fileHashesConfig.xml"
            };
            hashesConfig = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

        }

        public Dictionary<string, string> GetAllVersions()
        {
            var dictVersions = new Dictionary<string, string>();
            foreach (KeyValueConfigurationElement item in hashesConfig.AppSettings.Settings)
            {
                dictVersions[item.Key] = item.Value;
            }

            return dictVersions;
        }

        public string GetFileVersion(string fileHash)
        {
            // Returns null when the hash has no entry.
            return hashesConfig.AppSettings.Settings[fileHash]?.Value;
        }

        public void SetFileVersion(string fileHash, string fileVersion)
        {
            KeyValueConfigurationCollection settings = hashesConfig.AppSettings.Settings;

            // Adds a new key or overwrites the existing value, so a hash is never stored twice.
            if (settings[fileHash] == null)
            {
                settings.Add(fileHash, fileVersion);
            }
            else
            {
                settings[fileHash].Value = fileVersion;
            }

            hashesConfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(hashesConfig.AppSettings.SectionInformation.Name);
        }
    }
}
