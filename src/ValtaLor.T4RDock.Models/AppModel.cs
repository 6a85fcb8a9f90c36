/*
 * Describes one app in two ways: as the store lists it, with its name, version, commercial type
 * and URLs, and as it sits on this computer, with its install status, paths and loaded assembly.
 * It also carries the licence state that ActivationViewModel stamps onto it. IsFree, IsInstalled
 * and IsAppActivated are derived from its enum fields, and LoadAssembly fills Assembly from
 * AssemblyLocation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ac.AppApi.Models.Menu;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// An app (a feature of a product) as the store offers it and as it is installed
    /// </summary>
    public class AppModel
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public string AppShortName { get; set; }

        /// <summary>
        /// The short name in lowercase for comparisons that ignore case; null when AppShortName is
        /// null.
        /// </summary>
        public string AppShortNameInternal { get => AppShortName?.ToLower(); }

        public string Status { get; set; }

        public string Version { get; set; }

        public string RevitVersion { get; set; }

        public string RevitToolbarTabName { get; set; }

        public string RevitToolbarPanelName { get; set; }

        public string AppConfigLocation { get; set; }

        public string AssemblyLocation { get; set; }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string IconLocation { get; set; }

        public string InstallerUrl { get; set; }

        public string HelpUrl { get; set; }

        public string AppInstallerLocation { get; set; }

        public string InstallPathFinal { get; set; }

        public AppCommercialType AppCommerceType { get; set; }

        public AppStoreStatus AppInstallStatus { get; set; }

        public AppActivationStatus ActivationStatus { get; set; }

        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Follows ActivationStatus. For example, Trial or Free gives true, and Expired gives
        /// false.
        /// </summary>
        public bool IsAppActivated { get => IsActivatedStatus(ActivationStatus); }

        public bool CreateRevitToolbar { get; set; }

        public bool RecentlyInstalled { get; set; }

        public bool Uninstall { get; set; }

        public double Size { get; set; }

        public DateTime ValidUntil { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers need no null check.
        /// </summary>
        public IEnumerable<string> BelongsToProductGroups { get; set; } = new List<string>();

        /// <summary>
        /// Stays null until LoadAssembly runs, and only this class can set it.
        /// </summary>
        public Assembly Assembly { get; private set; }

        public DocableMenu Menu { get; set; }

        /// <summary>
        /// Loads the app's assembly from where it is installed
        /// </summary>
        public void LoadAssembly()
        {
            // When Assembly.LoadFrom throws, for example on a null or missing path, the property
            // keeps its earlier value.
            Assembly = Assembly.LoadFrom(AssemblyLocation);
        }

        public bool IsFree()
        {
            return AppCommerceType == AppCommercialType.Free;
        }

        public bool IsInstalled()
        {
            // Both the latest version and an outdated installed version count as installed.
            return AppInstallStatus == AppStoreStatus.InstalledOnPcLatest || AppInstallStatus == AppStoreStatus.InstalledOnPcNeedsUpdate;
        }

        /// <summary>
        /// Statuses that allow using, downloading and installing an app
        /// </summary>
        public static bool IsActivatedStatus(AppActivationStatus status)
        {
            // Names only the statuses that deny use; any status not listed here counts as
            // activated.
            return status != AppActivationStatus.NonActivated && status != AppActivationStatus.Expired &&
                   status != AppActivationStatus.AdminMessage && status != AppActivationStatus.Blocked;
        }

        public override string ToString()
        {
            return $"Name - {Name}, Version - {Version}";
        }
    }
}
