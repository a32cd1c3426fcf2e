/*
 * Reads app settings and connection strings from the application's configuration through
 * ConfigurationManager.
 */
using eFacturaManager.Abstract.Services;
using System.Collections.Specialized;
using System.Configuration;

namespace eFacturaManager.Core.Utilities
{
    public class SettingsProvider : ISettingsProvider
    {
        public int ReadInt(string key)
        {
            int returnValue = 0;
            NameValueCollection settings = ConfigurationManager.AppSettings;
            string? settingValue = settings[key];

            // TryParse sets the result to 0 on failure, so a missing key or non-numeric value
            // yields 0.
            int.TryParse(settingValue, out returnValue);
            return returnValue;
        }

        public string ReadString(string key)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // The null-forgiving operator only silences the compiler warning; a missing key still
            // returns null.
            string? settingValue = settings[key]!;
            return settingValue;
        }

        public string ReadConnectionString(string key)
        {
            string settingValue = string.Empty;
            var connections = ConfigurationManager.ConnectionStrings;

            // The name match ignores case and the loop never breaks early, so the last matching
            // entry wins; with no match the result is the empty string.
            foreach (ConnectionStringSettings conn in connections)
            {
                if (string.Equals(key, conn.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    settingValue = conn.ConnectionString;
                }
            }

            return settingValue;
        }
    }
}
