/*
 * Static helper that fetches translated text by key, with a fallback default.
 */
#region

using System.Reflection;

#endregion

namespace ValtaLor.T4RDock.Mui
{
    public class MuiHelper
    {
        public static string TranslateText(string key, string defaultValue)
        {
            // GetExecutingAssembly yields this helper's own assembly, not the caller's.
            return Ac.Mui.Localization.GetString(Assembly.GetExecutingAssembly(), key, defaultValue);
        }
    }
}
