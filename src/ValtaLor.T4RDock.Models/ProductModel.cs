/*
 * Holds one catalogue entry, either a product whose apps sit in Features or a product group whose
 * members sit in Products, plus the groups that contain it in ProductGroups. Install, free and
 * update state are not stored but computed on each call from the apps. The activation and licence
 * properties keep a value and report each change through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.T4RDock.Models.ExtensionMethods;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// A product of the store: a product with its apps (Features) or a product group with its Products
    /// </summary>
    public class ProductModel : ModelBase
    {
        /// <summary>
        /// Backing fields of the four notifying properties below; each setter raises
        /// OnPropertyChanged even when the new value equals the old one.
        /// </summary>
        private AppActivationStatus _activationStatus;
        private LicenseType _licenseType;
        private DateTime _validUntil;
        private DateTime _maintenanceValidUntil;

        public string Guid { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string IconUrl { get; set; }

        public string IconLocation { get; set; }

        public string HelpUrl { get; set; }

        public string VideoUrl { get; set; }

        public ProductType Type { get; set; }

        public bool IsRootProduct { get; set; }

        public double Size { get; set; }

        /// <summary>
        /// The three lists start empty rather than null, so the checks below can run on a product
        /// the catalogue never linked.
        /// </summary>
        public List<AppModel> Features { get; set; } = new List<AppModel>();

        public List<ProductModel> Products { get; set; } = new List<ProductModel>();

        public List<ProductModel> ProductGroups { get; set; } = new List<ProductModel>();

        public AppActivationStatus ActivationStatus
        {
            get => _activationStatus;
            set { _activationStatus = value; OnPropertyChanged(nameof(ActivationStatus)); }
        }

        public LicenseType LicenseType
        {
            get => _licenseType;
            set { _licenseType = value; OnPropertyChanged(nameof(LicenseType)); }
        }

        public DateTime ValidUntil
        {
            get => _validUntil;
            set { _validUntil = value; OnPropertyChanged(nameof(ValidUntil)); }
        }

        public DateTime MaintenanceValidUntil
        {
            get => _maintenanceValidUntil;
            set { _maintenanceValidUntil = value; OnPropertyChanged(nameof(MaintenanceValidUntil)); }
        }

        /// <summary>
        /// A product is installed when all its apps are; a product group when one of its products is
        /// </summary>
        public bool IsInstalled()
        {
            // Groups recurse, so a group that holds groups is installed when any nested product
            // is.
            if (Type == ProductType.ProductGroup)
                return Products.Any(p => p.IsInstalled());
            // A product with no apps counts as not installed, and so does one with three apps of
            // which two are installed.
            return Features.Count > 0 && Features.All(f => f.IsInstalled());
        }

        public bool IsActivated()
        {
            return AppModel.IsActivatedStatus(ActivationStatus);
        }

        public bool IsFree()
        {
            var apps = this.GetSingleApps();
            // An empty app list yields false, so a product is free only when it has apps and each
            // one is free.
            return apps.Count > 0 && apps.All(a => a.IsFree());
        }

        public bool NeedsUpdate()
        {
            return this.GetSingleApps().Any(a => a.AppInstallStatus == AppStoreStatus.InstalledOnPcNeedsUpdate);
        }

        public bool IsNetworkLicense()
        {
            return LicenseType == LicenseType.NetworkLicense;
        }

        public override string ToString()
        {
            return $"Name - {Name}, Type - {Type}";
        }
    }
}
