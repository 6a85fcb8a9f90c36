/*
 * Opens the root key of a registry hive in the default registry view.
 */
using Microsoft.Win32;

namespace ValtaLor.T4RDock.Services.Utils
{
    public static class RegistryUtils
    {
        public static RegistryKey GetBaseRegisterKey(RegistryHive hive)
        {
            return RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        }
    }
}
