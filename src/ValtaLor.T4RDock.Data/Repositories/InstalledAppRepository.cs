using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ac.Dock.AppRemover.Model;
using Microsoft.Win32;
using Prism.Events;
using ValtaLor.T4RDock.Data.Interfaces;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.Utils;

namespace ValtaLor.T4RDock.Data.Repositories
{
    /// <summary>
    /// The apps the dock has installed, read from the keys RegistryController wrote
    /// </summary>
    public class InstalledAppRepository : IInstalledAppRepository
    {
        private readonly IEventAggregator _eventAggregator;
        private List<ProductModel> _startupProducts;

        public InstalledAppRepository(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The installed products as Revit started with them, read once: start-up loads their apps' assemblies and
        /// shutdown calls the same apps
        /// </summary>
        public IEnumerable<ProductModel> GetAllProducts()
        {
            // Cached on the first call for this instance's lifetime. A failed first read caches an
            // empty list. Apps without a ProductName share one product with an empty name.
            return _startupProducts ?? (_startupProducts = ReadRecords()
                .GroupBy(r => r.Key, r => r.Value)
                .Select(g => new ProductModel { Name = g.Key, Type = ProductType.Product, Features = g.ToList() })
                .ToList());
        }

        /// <summary>
        /// The installed apps as they are recorded now
        /// </summary>
        public List<AppModel> GetInstalledApps()
        {
            // Not cached, unlike GetAllProducts.
            return ReadRecords().Select(r => r.Value).ToList();
        }

        /// <summary>
        /// Each installed app with the name of the product it was installed with
        /// </summary>
        private List<KeyValuePair<string, AppModel>> ReadRecords()
        {
            var apps = new List<KeyValuePair<string, AppModel>>();
            try
            {
                // A missing root key yields no apps and publishes no error.
                using (var root = RegistryUtils.GetBaseRegisterKey(RegistryHive.CurrentUser).OpenSubKey(RegistyConstants.PathToKeys))
                {
                    foreach (var guid in root?.GetSubKeyNames() ?? new string[0])
                    {
                        using (var key = root.OpenSubKey(guid))
                        {
                            // Missing values read as empty strings. A value of another registry
                            // type makes the cast throw, which ends the read with the apps
                            // gathered so far.
                            var assemblyLocation = (string)key.GetValue("AssemblyLocation", "");
                            // A missing or unparseable type leaves the default, Commercial.
                            Enum.TryParse((string)key.GetValue("AppCommerceType", ""), out AppCommercialType commerceType);
                            // CreateRevitToolbar is true only for the exact string "True". Every
                            // recorded app gets InstalledOnPcLatest.
                            apps.Add(new KeyValuePair<string, AppModel>((string)key.GetValue("ProductName", ""), new AppModel
                            {
                                Guid = guid,
                                Name = (string)key.GetValue("Name", ""),
                                AppShortName = (string)key.GetValue("AppShortName", ""),
                                Version = (string)key.GetValue("Version", ""),
                                AppCommerceType = commerceType,
                                AssemblyLocation = assemblyLocation,
                                AssemblyName = Path.GetFileName(assemblyLocation),
                                ClassName = (string)key.GetValue("ClassName", ""),
                                IconLocation = (string)key.GetValue("IconLocation", ""),
                                InstallPathFinal = (string)key.GetValue("InstallPath", ""),
                                RevitToolbarTabName = (string)key.GetValue("RevitToolbarTabName", ""),
                                RevitToolbarPanelName = (string)key.GetValue("RevitToolbarPanelName", ""),
                                CreateRevitToolbar = (string)key.GetValue("CreateRevitToolbar", "") == bool.TrueString,
                                BelongsToProductGroups = (string[])key.GetValue("ProductGroups", new string[0]),
                                AppInstallStatus = AppStoreStatus.InstalledOnPcLatest
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The partial list is still returned after the error is published.
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = ex.Message });
            }
            return apps;
        }
    }
}
