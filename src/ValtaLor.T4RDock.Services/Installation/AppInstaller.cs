/*
 * Installs the apps of one or more products in two phases. First it extracts their MSI installers
 * into per-app folders with an external, elevated extractor process. Then it finds each app's
 * .addin file and assembly on disk and registers the result through the registry controller. Every
 * public method collects the apps whose status is not InstalledOnPcLatest and passes them all to
 * ExtractApps in a single process run. That run also sets each app's InstallPathFinal, which the
 * second phase needs to read and register the apps, so the two phases must stay in this order.
 * Failures are logged or published as ErrorOccuredEvent messages and end in a null return rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Ac.AppApi.Catalog;
using ValtaLor.MsiAppInstaller;
using ValtaLor.MsiAppInstaller.Models;
using ValtaLor.MsiAppInstaller.Services;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.ExtensionMethods;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Services.Utils;
using ValtaLor.Utilities;
using Prism.Events;

namespace ValtaLor.T4RDock.Services.Installation
{
    /// <summary>
    /// Keeps no per-call state in fields; each public method builds its own lists and returns the
    /// apps it registered, an empty list when none succeeded, or null when a phase threw.
    /// </summary>
    public class AppInstaller : IAppInstaller
    {
        /// <summary>
        /// Used to publish ErrorOccuredEvent messages and handed to every ReadAppFromDtx reader
        /// created here.
        /// </summary>
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Receives every registration, both for freshly extracted apps and for apps that were
        /// already at the latest version.
        /// </summary>
        private RegistryController _registryController;

        public AppInstaller(IEventAggregator eventAggregator, RegistryController registryController)
        {
            _eventAggregator = eventAggregator;
            _registryController = registryController;
        }

        /// <summary>
        /// Works on the product's Features. Apps already at the latest version are only registered,
        /// while the rest are extracted first and then read from disk and registered.
        /// </summary>
        public List<AppModel> InstallProduct(ProductModel product)
        {
            var extractedApps = new List<AppModel>();
            // Extracting files from msi installers
            try
            {
                // first take all apps that need to be freshly installed
                extractedApps = product.Features.Where(p => p.AppInstallStatus != AppStoreStatus.InstalledOnPcLatest).ToList();
                // Skipping the extractor when nothing needs installing avoids starting an elevated
                // process with no arguments.
                if (extractedApps.Count != 0)
                {
                    ExtractApps(extractedApps);
                }
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallProduct failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                // An extraction failure aborts the whole product, so even the apps that are
                // already installed are not registered.
                return null;
            }

            try
            {
                var installedApps = new List<AppModel>();
                // register all apps with status IsInstalled
                foreach (AppModel extApp in product.Features.Where(f => f.AppInstallStatus == AppStoreStatus.InstalledOnPcLatest).ToList())
                {
                    // Already-installed apps skip extraction but still get the toolbar flag and a
                    // fresh registration under this product.
                    extApp.CreateRevitToolbar = true;
                    RegisterInstalledApp(extApp, product);
                    extApp.RecentlyInstalled = true;
                    installedApps.Add(extApp);
                }
                // install all apps in extractedApps list
                if (!CollectionUtils.IsNullOrEmptyIList(extractedApps))
                {
                    // ExtractApps has set InstallPathFinal on each of these apps, and
                    // InstallFeature uses that path to find the app's .addin files.
                    foreach (AppModel app in extractedApps)
                    {
                        if (app != null)
                        {
                            var extApp = InstallFeature(app, product);
                            // InstallFeature returns null after publishing its own error, so one
                            // failing app is left out of the result while the others continue.
                            if (extApp != null)
                            {
                                extApp.RecentlyInstalled = true;
                                installedApps.Add(extApp);
                            }
                        }
                    }
                }
                return installedApps;
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallProduct failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
            }
            // Reached only after the second phase threw; apps registered before the exception are
            // not returned.
            return null;
        }

        /// <summary>
        /// Runs the same two phases as InstallProduct across several products, using GetSingleApps
        /// instead of Features, with one extractor run covering every product.
        /// </summary>
        public List<AppModel> InstallMultipleProducts(IEnumerable<ProductModel> products)
        {
            var extractedApps = new List<AppModel>();

            // Extracting files from msi installers
            try
            {
                // first take all apps that need to be freshly installed
                extractedApps = products.SelectMany(a => a.GetSingleApps().Where(p => p.AppInstallStatus != AppStoreStatus.InstalledOnPcLatest)).ToList();
                // The flattened list is not deduplicated, so an app shared by two products is
                // passed to the extractor once for each product.
                if (extractedApps.Count != 0)
                {
                    ExtractApps(extractedApps);
                }
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallMultipleProducts failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                return null;
            }
            try
            {
                var installedApps = new List<AppModel>();
                // first find all apps that have appInstallStatus = IsInstalled (aveilable inside the datastore)
                // install all apps in extractedApps list
                foreach (ProductModel product in products)
                {
                    // register all apps with status IsInstalled
                    foreach (AppModel extApp in product.GetSingleApps().Where(f => f.AppInstallStatus == AppStoreStatus.InstalledOnPcLatest).ToList())
                    {
                        // These already-installed apps are added to the result without
                        // RecentlyInstalled being set.
                        extApp.CreateRevitToolbar = true;
                        RegisterInstalledApp(extApp, product);
                        installedApps.Add(extApp);
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(extractedApps))
                    {
                        // An entry passes for every product that contains its Guid. With Guid G in
                        // products P1 and P2, the list holds two G entries and each product's pass
                        // installs both, which makes four InstallFeature calls and up to four
                        // result entries.
                        foreach (AppModel app in extractedApps.Where(a => product.GetSingleApps().Any(f => f.Guid == a.Guid)).ToList())

                        {
                            if (app != null)
                            {
                                var extApp = InstallFeature(app, product);
                                if (extApp != null)
                                {
                                    extApp.RecentlyInstalled = true;
                                    installedApps.Add(extApp);
                                }
                            }
                        }
                    }
                }
                return installedApps;
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallMultipleProducts failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
            }
            return null;
        }

        /// <summary>
        /// Update path for one product. It extracts the apps not at the latest version and then
        /// reads and registers them inline, without InstallFeature. Every .addin file is processed,
        /// so an app folder with several .addin files can add several entries. Apps already at the
        /// latest version are neither registered nor returned.
        /// </summary>
        public List<AppModel> InstallProductUpdate(ProductModel product)
        {
            var extractedApps = new List<AppModel>();
            try
            {
                // first take all apps that need to be freshly installed
                extractedApps = product.GetSingleApps().Where(f => f.AppInstallStatus != AppStoreStatus.InstalledOnPcLatest).ToList();
                if (extractedApps.Count != 0)
                {
                    ExtractApps(extractedApps);
                }
            }
            catch (Exception e)
            {
                // This catch publishes the error but does not write it to the log.
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                return null;
            }

            try
            {
                var installedApps = new List<AppModel>();
                if (!CollectionUtils.IsNullOrEmptyIList(extractedApps))
                {
                    foreach (var extractedApp in extractedApps)
                    {
                        if (extractedApp != null)
                        {
                            string name = extractedApp.Name;
                            // Throws if InstallPathFinal does not exist. Since this call sits
                            // outside the inner try blocks, the failure reaches the outer catch
                            // and the method returns null for the whole product.
                            var allAddins = Directory.GetFiles(extractedApp.InstallPathFinal, "*.addin", SearchOption.AllDirectories);
                            if (allAddins.Any())
                            {
                                try
                                {
                                    foreach (var addinFile in allAddins)
                                    {
                                        // The Assembly element may hold a path, and only the text
                                        // after the last backslash is kept. For example,
                                        // "Tools\Sub\MyApp.dll" becomes "MyApp.dll", and the
                                        // search below finds it relative to the .addin file's
                                        // folder.
                                        try
                                        {
                                            // get the dll's file name from the .addin file
                                            string file = XmlSerializerUtils.RetrieveXmlElementValue(XmlReader.Create(addinFile), "Assembly").Split(new[] { '\\' }).Last().ToString();
                                            // then search for that dll in the folder of the .addin file, including subfolders
                                            string[] allDlls = Directory.GetFiles(Path.GetDirectoryName(addinFile), file, SearchOption.AllDirectories);
                                            // When several copies match, the shortest full path
                                            // wins. Given X\MyApp.dll and X\bin\MyApp.dll, the
                                            // first one is read.
                                            if (allDlls != null && allDlls.Length > 0)
                                            {
                                                // order by the shortest path (needed because of apps with more DLLs)
                                                allDlls = allDlls.OrderBy(x => x.Length).ToArray();
                                                // A new reader is created for each .addin file that
                                                // resolves to a DLL.
                                                ReadAppFromDtx readDtx = new ReadAppFromDtx(_eventAggregator);
                                                var extApp = readDtx.ReadApp(extractedApp, allDlls[0]);
                                                if (extApp != null)
                                                {
                                                    // This path does not set CreateRevitToolbar before
                                                    // registering, unlike InstallFeature.
                                                    RegisterInstalledApp(extApp, product);
                                                    extApp.RecentlyInstalled = true;
                                                    installedApps.Add(extApp);
                                                }
                                            }
                                            else
                                            {
                                                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageAppDllFileNotFound", "Application's \"{0}\" install error.\nAssembly file \"{1}\" was not found."), name, file) });
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LoggerInternal.WriteLine(string.Format("InstallProductUpdate failure"), e, System.Diagnostics.SourceLevels.Critical);
                                            _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                                .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                                            // A failure on one .addin file is reported and the
                                            // loop moves on to the next file of the same app.
                                            continue;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                       .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });

                                    // Abandons the remaining .addin files of this app and moves to
                                    // the next extracted app.
                                    continue;
                                }
                            }
                            else
                            {
                                // An app folder with no .addin file at any depth is reported and
                                // contributes nothing to the result.
                                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageInstalledAppFilesNotFound", "Extracted app:\n{0},\naddin file was not found in:\n{1}"), name, extractedApp.InstallPathFinal) });
                            }
                        }
                    }
                }
                return installedApps;
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallProductUpdate failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
            }
            return null;
        }

        /// <summary>
        /// Update path for several products. Candidates are deduplicated by Guid before extraction,
        /// so each app goes through the extractor once even when products share it. Apps already at
        /// the latest version are not registered.
        /// </summary>
        public List<AppModel> InstallMultipleProductUpdates(IEnumerable<ProductModel> products)
        {
            var extractedApps = new List<AppModel>();
            // Extracting files from msi installers
            try
            {
                // first take all apps that need to be freshly installed
                extractedApps = products.SelectMany(a => a.GetSingleApps().Where(p => p.AppInstallStatus != AppStoreStatus.InstalledOnPcLatest)).GroupBy(x => x.Guid).Select(f => f.First()).ToList();
                if (extractedApps.Count != 0)
                {
                    ExtractApps(extractedApps);
                }
            }
            catch (Exception e)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                return null;
            }
            try
            {
                var installedApps = new List<AppModel>();
                // install all apps in extractedApps list
                foreach (ProductModel product in products)
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(extractedApps))
                    {
                        // extractedApps holds each Guid once, but an app shared by products P1 and
                        // P2 still matches both. It is therefore installed twice, registered once
                        // under each product, and appears twice in the result.
                        foreach (AppModel app in extractedApps.Where(a => product.GetSingleApps().Any(f => f.Guid == a.Guid)).GroupBy(x => x.Guid).Select(f => f.First()).ToList())
                        {
                            if (app != null)
                            {
                                var extApp = InstallFeature(app, product);
                                if (extApp != null)
                                {
                                    extApp.RecentlyInstalled = true;
                                    installedApps.Add(extApp);
                                }
                            }
                        }
                    }
                }
                return installedApps;
            }
            catch (Exception e)
            {
                Logger.LoggerInternal.WriteLine(string.Format("InstallMultipleProductUpdates failure"), e, System.Diagnostics.SourceLevels.Critical);
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
            }
            return null;
        }

        /// <summary>
        /// Scans the app's .addin files under InstallPathFinal and resolves the assembly each one
        /// names. It reads the app from that DLL and registers it, and the first .addin that yields
        /// an app wins so later files are not read. Returns null after publishing an error when
        /// there is no .addin, no matching DLL or no readable app.
        /// </summary>
        private AppModel InstallFeature(AppModel extractedApp, ProductModel product)
        {
            string name = extractedApp.Name;
            // This call is outside every try block here, so a missing or unreadable install folder
            // throws to the caller instead of returning null.
            var allAddins = Directory.GetFiles(extractedApp.InstallPathFinal, "*.addin", SearchOption.AllDirectories);
            if (allAddins.Any())
            {
                try
                {
                    foreach (var addinFile in allAddins)
                    {
                        try
                        {
                            // get the dll's file name from the .addin file
                            string file = XmlSerializerUtils.RetrieveXmlElementValue(XmlReader.Create(addinFile), "Assembly").Split(new[] { '\\' }).Last().ToString();
                            // then search for that dll in the folder of the .addin file, including subfolders
                            string[] allDlls = Directory.GetFiles(Path.GetDirectoryName(addinFile), file, SearchOption.AllDirectories);
                            // Directory.GetFiles returns an empty array when nothing matches, so
                            // the length test is what decides between reading and reporting.
                            if (allDlls != null && allDlls.Length > 0)
                            {
                                // order by the shortest path (needed because of apps with more DLLs)
                                allDlls = allDlls.OrderBy(x => x.Length).ToArray();
                                ReadAppFromDtx readDtx = new ReadAppFromDtx(_eventAggregator);
                                // The reader receives the extracted app and the chosen DLL path; a
                                // null result falls through to the next .addin file without any
                                // message from this method.
                                var extApp = readDtx.ReadApp(extractedApp, allDlls[0]);
                                if (extApp != null)
                                {
                                    // Both flags are set before registration, so the registry
                                    // controller gets the app with them already true.
                                    extApp.CreateRevitToolbar = true;
                                    extApp.RecentlyInstalled = true;
                                    RegisterInstalledApp(extApp, product);
                                    return extApp;
                                }
                            }
                            else
                            {
                                // A missing DLL is reported and the next .addin file, if any, is
                                // tried.
                                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageAppDllFileNotFound", "Application's \"{0}\" install error.\nAssembly file \"{1}\" was not found."), name, file) });
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors on one .addin file, such as unreadable XML or a missing
                            // Assembly element, are reported and do not stop the remaining files.
                            Logger.LoggerInternal.WriteLine(string.Format("InstallFeature failure"), e, System.Diagnostics.SourceLevels.Critical);
                            _eventAggregator.GetEvent<ErrorOccuredEvent>()
                                .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LoggerInternal.WriteLine(string.Format("InstallFeature failure"), e, System.Diagnostics.SourceLevels.Critical);
                    _eventAggregator.GetEvent<ErrorOccuredEvent>()
                       .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), e.Message) });
                }
            }
            else
            {
                // No .addin file anywhere under the install folder means the extraction left
                // nothing usable for this app.
                _eventAggregator.GetEvent<ErrorOccuredEvent>()
                    .Publish(new ErrorOccuredEventArgs { Message = string.Format(MuiHelper.TranslateText("messageInstalledAppFilesNotFound", "Extracted app:\n{0},\naddin file was not found in:\n{1}"), name, extractedApp.InstallPathFinal) });
            }
            // Reached when no .addin file existed or every one failed to produce an app.
            return null;
        }

        /// <summary>
        /// Chooses the product name and group names under which an app is registered. Inside a
        /// product group, the app is registered under the member product that contains it. A
        /// standalone product uses its own name and groups.
        /// </summary>
        private void RegisterInstalledApp(AppModel app, ProductModel product)
        {
            if (product.Type == ProductType.ProductGroup)
            {
                var groupProducts = new List<string>();
                string activeProductName = app.Name;
                // When GetProductsByAppModel returns null or an empty result, the app's own name
                // is used as the product name and only this group is listed.
                var temp = product.GetProductsByAppModel(app)?.FirstOrDefault();
                if (temp != null)
                {
                    activeProductName = temp.Name;
                    if (temp.ProductGroups.Count != 0)
                    {
                        groupProducts.AddRange(temp.ProductGroups.Select(s => s.Name));
                    }
                }
                // Makes sure the group being installed is listed exactly once. If member "Pro"
                // belongs to groups Suite and Bundle, installing via group "Suite" gives
                // RegisterApp(app, "Pro", [Suite, Bundle]). Installing via group "Extras" gives
                // [Suite, Bundle, Extras].
                if (groupProducts.Count == 0 || !groupProducts.Any(g => g == product.Name))
                {
                    groupProducts.Add(product.Name);
                }
                _registryController.RegisterApp(app, activeProductName, groupProducts);
            }
            else
            {
                // A product with no groups is registered with an empty group list.
                var groupProducts = new List<string>();
                if (product.ProductGroups.Count != 0)
                {
                    groupProducts.AddRange(product.ProductGroups.Select(s => s.Name));
                }
                _registryController.RegisterApp(app, product.Name, groupProducts);
            }
        }

        /// <summary>
        /// Runs the extractor once for all given apps, sets each app's target folder, and throws if
        /// the extractor reports failure. Callers must pass a non-empty list, which every public
        /// method checks before calling.
        /// </summary>
        private void ExtractApps(List<AppModel> apps)
        {
            Process pro = new Process();
            pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The extractor path is built by plain concatenation, so LocalPath must already end
            // with a directory separator.
            var path = PathLocator.GetInstallLocation().LocalPath;
            pro.StartInfo.FileName = path + "ValtaLor.MsiExtractor.exe";
            foreach (var app in apps)
            {
                string name = app.Name;
                // The version read from the installer forms the last folder level, so different
                // versions of one app land in separate folders.
                string version = AppInstallerFromConfig.GetProductVersion(app.AppInstallerLocation);
                // For app "MyApp" with version "2.1", the target is
                // root\FolderDockTools\CurrentRevitVersion\MyApp\2.1. The root depends on
                // SettingsModel.InstallAppsInProgramData.
                string rootDirInProgramData = Path.Combine(AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, name, version);
                // Arguments build up as quoted installer and target pairs in app order. For apps A
                // and B the command line becomes "A.msi" "dirA" "B.msi" "dirB".
                if (string.IsNullOrWhiteSpace(pro.StartInfo.Arguments))
                {
                    pro.StartInfo.Arguments = $"\"{app.AppInstallerLocation}\" \"{rootDirInProgramData}\"";
                }
                else
                {
                    pro.StartInfo.Arguments += $" \"{app.AppInstallerLocation}\" \"{rootDirInProgramData}\"";

                }
                // InstallPathFinal is set before the extractor runs, so it points at the target
                // folder even if extraction later fails.
                app.InstallPathFinal = rootDirInProgramData;
            }
            // The runas verb asks Windows to start the extractor with elevated rights.
            pro.StartInfo.Verb = "runas";
            pro.Start();
            // Blocks the calling thread until the extractor ends, because the .addin scans that
            // follow need the extracted files in place.
            pro.WaitForExit();
            // A non-zero exit code becomes an exception, which each caller's first catch turns
            // into an error message and a null result.
            if (pro.ExitCode != 0)
                throw new InvalidOperationException(string.Format(MuiHelper.TranslateText("messageExtractionFailed", "Extracting the installers failed with exit code {0}."), pro.ExitCode));
        }
    }
}
