/*
 * Reads key/value pairs from the settings file in the app's base directory on the first read of
 * AppSettings and keeps them for all later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// Reads the settings file that ships with the app (AppSettings.config beside it:
    /// &lt;appSettings&gt;&lt;add key="..." value="..."/&gt;&lt;/appSettings&gt;).
    /// </summary>
    public static class ConfigurationManager
    {
        public const string SettingsFile = "AppSettings.config";

        private static AppSettings _appSettings;

        public static AppSettings AppSettings
        {
            get
            {
                if (_appSettings == null)
                    _appSettings = Load(System.IO.Path.Combine(AppContext.BaseDirectory, SettingsFile));
                return _appSettings;
            }
        }

        private static AppSettings Load(string path)
        {
            var values = new Dictionary<string, string>();
            // A missing file gives empty settings, so every key then reads null.
            if (File.Exists(path))
            {
                // Only direct add children of the root are read; a repeated key keeps its last
                // value, and a missing value attribute stores null.
                foreach (var add in XDocument.Load(path).Root.Elements("add"))
                    values[(string)add.Attribute("key")] = (string)add.Attribute("value");
            }
            return new AppSettings(values);
        }
    }
}
