/*
 * Writes an app's install details as values under its own key in the current user's hive, one
 * subkey per guid, and later updates only the toolbar flag of that key.
 */
using System.Collections.Generic;
using Ac.Dock.AppRemover.Model;
using Microsoft.Win32;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.Utils;

namespace ValtaLor.T4RDock.Services.Installation
{
    /// <summary>
    /// Records each installed app as a registry key under <see cref="RegistyConstants.PathToKeys"/>, named by its guid
    /// </summary>
    public class RegistryController
    {
        public static string GetAppKeyPath(string appGuid)
        {
            return RegistyConstants.PathToKeys + "\\" + appGuid;
        }

        public void RegisterApp(AppModel app, string productName, List<string> productGroups)
        {
            // CreateSubKey opens the key if it already exists, so registering the same guid again
            // overwrites its values.
            using (var key = RegistryUtils.GetBaseRegisterKey(RegistryHive.CurrentUser).CreateSubKey(GetAppKeyPath(app.Guid)))
            {
                // Null strings become empty ones because RegistryKey.SetValue rejects a null
                // value.
                key.SetValue("Name", app.Name ?? "");
                key.SetValue("AppShortName", app.AppShortName ?? "");
                key.SetValue("Version", app.Version ?? "");
                key.SetValue("AppCommerceType", app.AppCommerceType.ToString());
                key.SetValue("AssemblyLocation", app.AssemblyLocation ?? "");
                key.SetValue("ClassName", app.ClassName ?? "");
                key.SetValue("IconLocation", app.IconLocation ?? "");
                key.SetValue("InstallPath", app.InstallPathFinal ?? "");
                key.SetValue("RevitToolbarTabName", app.RevitToolbarTabName ?? "");
                key.SetValue("RevitToolbarPanelName", app.RevitToolbarPanelName ?? "");
                // Enum and bool values are stored as text, such as True or False for the toolbar
                // flag.
                key.SetValue("CreateRevitToolbar", app.CreateRevitToolbar.ToString());
                key.SetValue("ProductName", productName ?? "");
                // A string array is stored as a multi-string value; a null group list stores an
                // empty one.
                key.SetValue("ProductGroups", (productGroups ?? new List<string>()).ToArray());
            }
        }

        /// <summary>
        /// Keeps whether the dock shows the app's panel on Revit's ribbon
        /// </summary>
        public void SetCreateRevitToolbar(AppModel app)
        {
            using (var key = RegistryUtils.GetBaseRegisterKey(RegistryHive.CurrentUser).OpenSubKey(GetAppKeyPath(app.Guid), true))
            {
                // OpenSubKey returns null for an app that was never registered, and then nothing
                // is written.
                key?.SetValue("CreateRevitToolbar", app.CreateRevitToolbar.ToString());
            }
        }
    }
}
