/*
 * Parses the settings file next to the executing assembly into a case-insensitive key-value table
 * on first use, and answers every lookup from that table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ValtaLor.T4RDock.Themes
{
    /// <summary>
    /// Reads the dock's settings file (T4RDock.settings beside the add-in)
    /// </summary>
    public static class ThemeManager
    {
        public const string SettingsFileName = "T4RDock.settings";

        private static Dictionary<string, string> _values;

        public static string GetValue(string key)
        {
            // If reading fails, _values stays null, so the next call tries the file again.
            if (_values == null)
            {
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SettingsFileName);
                // Lines starting with # and lines without = are skipped, and each line splits at
                // its first =, so Url = a=b gives key Url and value a=b; a repeated key throws.
                _values = File.ReadAllLines(path)
                    .Where(l => !l.TrimStart().StartsWith("#") && l.Contains("="))
                    .Select(l => l.Split(new[] { '=' }, 2))
                    .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            }
            return _values.TryGetValue(key, out var value) ? value : null;
        }

        public static string GetVendorValue()
        {
            return GetValue("Vendor");
        }
    }
}
