/*
 * Builds one shared test environment for the dock tests: a fresh temp folder holding the
 * catalogue, maintenance data and six MSIs that wixl packs from generated WiX sources, served by a
 * WebStore on ThemeManager's AppStoreBaseUrl. xUnit creates one DockFixture for every class marked
 * [Collection("Dock")] and runs those classes one after another, since they share the store,
 * folders and registry. InstallTests, LicenceTests and ProductDetailTests call Reset in their
 * constructors to clear what earlier tests left. The static helpers build a MainViewModel the way
 * the dock is assembled, then drive it: OpenProduct publishes OpenViewEvent and reads
 * CurrentViewModel, and Install runs the install command and waits for the download to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ac.Dock.AppRemover.Model;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Prism.Events;
using ValtaLor.MsiAppInstaller;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Data.Repositories;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Themes;
using ValtaLor.T4RDock.UI.Controllers;
using ValtaLor.T4RDock.UI.ViewModels;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    /// <summary>
    /// Gives the "Dock" collection its single DockFixture, which xUnit disposes after the
    /// collection's last test.
    /// </summary>
    [CollectionDefinition("Dock")]
    public class DockCollection : ICollectionFixture<DockFixture> { }

    /// <summary>
    /// The web store stand-in serving the test catalogue, with the sample app packed into MSIs by wixl
    /// </summary>
    public class DockFixture : IDisposable
    {
        /// <summary>
        /// Written as AppGuid into every generated PackageContents.dtx; tests pass it to
        /// RegistryController.GetAppKeyPath to find the app's registry key.
        /// </summary>
        public const string SampleGuid = "a1b2c3d4-0000-4000-8000-000000000001";
        /// <summary>
        /// Deleted by Reset; installs are checked below it, e.g. 2020/Smart Browser/1.0.0.
        /// </summary>
        public static readonly string AppsFolder = Path.Combine(AppInstallConstants.GetRootFolderForInstall(false), AppInstallConstants.FolderDockTools);
        /// <summary>
        /// The roaming AppData settings folder, which Reset also deletes so saved settings do not
        /// carry over between tests.
        /// </summary>
        public static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TOOLS 4 BIM");

        public DockFixture()
        {
            // The "N" format gives 32 hex digits without dashes, so each fixture gets its own
            // folder and leaves no earlier run's files behind.
            StoreFolder = Path.Combine(Path.GetTempPath(), "T4RDockStore" + Guid.NewGuid().ToString("N"));
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "store");
            Directory.CreateDirectory(Path.Combine(StoreFolder, "installers"));
            // Only maintenance.json is copied as is; appstore.json is written by SetCatalogue
            // because its URL placeholder must be filled first.
            File.Copy(Path.Combine(data, "maintenance.json"), Path.Combine(StoreFolder, "maintenance.json"));
            SetCatalogue(s => s);
            // SampleApp 1.0.0 and 2.0.0 differ only in MSI version and dtx VersionMinor (1 and 2);
            // the others are broken: no .addin, no .dtx, an .addin without an Assembly element,
            // and a cabinet kept outside the MSI.
            BuildMsi("SampleApp-1.0.0.msi", "1.0.0", 1, addin: true, dtx: true);
            BuildMsi("SampleApp-2.0.0.msi", "2.0.0", 2, addin: true, dtx: true);
            BuildMsi("NoAddin.msi", "1.0.0", 1, addin: false, dtx: true);
            BuildMsi("NoDtx.msi", "1.0.0", 1, addin: true, dtx: false);
            BuildMsi("BadAddin.msi", "2.0.0", 2, addin: true, dtx: true, assembly: false);
            BuildMsi("NoCabinet.msi", "2.0.0", 2, addin: true, dtx: true, embedCab: false);
            // The server starts last, so every file it serves already exists.
            StartStore();
        }

        public string StoreFolder { get; }

        /// <summary>
        /// Null between StopStore and the next StartStore or Reset.
        /// </summary>
        public WebStore.WebStore Store { get; private set; }

        /// <summary>
        /// Serves the test catalogue, changed by the edit
        /// </summary>
        public void SetCatalogue(Func<string, string> edit)
        {
            // The template is reread on every call, so edits do not pile up: SetCatalogue(s => s)
            // restores the original. WebStore reads files from disk per request, so the change
            // applies on the next request without a restart.
            var catalogue = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "store", "appstore.json"));
            // The placeholder is filled before the edit runs, so an edit can match text that
            // contains the real store URL.
            File.WriteAllText(Path.Combine(StoreFolder, "appstore.json"), edit(catalogue.Replace("{StoreBaseUrl}", ThemeManager.GetValue("AppStoreBaseUrl"))));
        }

        public void StopStore()
        {
            // Stopping makes the store unreachable for tests of failing requests; Store is then
            // null.
            Store.Dispose();
            Store = null;
        }

        public void StartStore()
        {
            // The ?? keeps a running server, so Reset never opens a second listener on the same
            // URL prefix.
            Store = Store ?? new WebStore.WebStore(ThemeManager.GetValue("AppStoreBaseUrl"), StoreFolder);
        }

        /// <summary>
        /// Forgets every install, registry record and setting of earlier tests
        /// </summary>
        public void Reset()
        {
            // A previous test may have stopped the store or edited the catalogue, so both are
            // restored before anything else.
            StartStore();
            SetCatalogue(s => s);
            // The Where filter skips absent folders, since Directory.Delete throws
            // DirectoryNotFoundException on a missing path.
            foreach (var folder in new[] { AppsFolder, SettingsFolder }.Where(Directory.Exists))
                Directory.Delete(folder, true);
            // The false argument makes a missing key no error.
            Registry.CurrentUser.DeleteSubKeyTree(RegistyConstants.PathToKeys, false);
            // Cleared so the next connection check runs again against this test's store.
            InternetConnectionService.WasChecked = false;
        }

        /// <summary>
        /// The dock as Start joins it, with Revit played by the stand-in host
        /// </summary>
        public static MainViewModel CreateDock(IEventAggregator eventAggregator, UIControlledApplication revit, List<string> errors)
        {
            // Subscribed before the controller and view model are built, so errors raised while
            // the dock starts are collected too; every dock built with the same list adds to it.
            eventAggregator.GetEvent<ErrorOccuredEvent>().Subscribe(e => errors.Add(e.Message));
            var revitEventsController = new RevitEventsController(revit);
            // Idling is raised once the controller has registered its handlers and before the view
            // model exists.
            revitEventsController.RegisterEvents(revit);
            revit.RaiseIdling();
            return new MainViewModel(eventAggregator, DockLoadingSettings.ConstructRepository(), revitEventsController, RecentlyUsedAppsOrderProvider.ConstructRepository(), new InstalledAppRepository(eventAggregator), NewsFeedIdProvider.ConstructRepository());
        }

        public static ProductDetailViewModel OpenProduct(IEventAggregator eventAggregator, MainViewModel main, string name)
        {
            // Single throws unless exactly one product has the name; the cast assumes the event
            // has already replaced CurrentViewModel by the time Publish returns.
            eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(ProductDetailViewModel), Pack = main.Products.Single(p => p.Name == name) });
            return (ProductDetailViewModel)main.CurrentViewModel;
        }

        public static ProductDetailViewModel Install(IEventAggregator eventAggregator, MainViewModel main, string name)
        {
            // The wait follows the command, so the installer has been downloaded and processed
            // before any assertion.
            OpenProduct(eventAggregator, main, name).InstallProductCommand.Execute(null);
            WaitWhileDownloading(main);
            // CurrentViewModel is read again after the wait rather than reusing the detail the
            // command ran on.
            return (ProductDetailViewModel)main.CurrentViewModel;
        }

        public static void WaitWhileDownloading(MainViewModel main)
        {
            // SpinUntil returns false after one minute, so a download that never ends fails the
            // test instead of hanging it.
            Assert.True(SpinWait.SpinUntil(() => !main.IsDownloading, TimeSpan.FromMinutes(1)));
        }

        /// <summary>
        /// Stages the files for one MSI in build/&lt;name&gt;, writes app.wxs and runs wixl. File
        /// Ids follow the list order: with both optional files, SampleApp.dll is f0, AppId.txt f1,
        /// SampleApp.addin f2 and PackageContents.dtx f3. With assembly false, the .addin keeps
        /// only FullClassName. With embedCab false, the MSI refers to an external app.cab instead
        /// of carrying it.
        /// </summary>
        private void BuildMsi(string fileName, string version, int minor, bool addin, bool dtx, bool assembly = true, bool embedCab = true)
        {
            var folder = Path.Combine(StoreFolder, "build", Path.GetFileNameWithoutExtension(fileName));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleApp", "SampleApp.dll"), Path.Combine(folder, "SampleApp.dll"));
            File.WriteAllText(Path.Combine(folder, "AppId.txt"), "SAMPLE");
            var files = new List<string> { "SampleApp.dll", "AppId.txt" };
            if (addin)
            {
                File.WriteAllText(Path.Combine(folder, "SampleApp.addin"), "<RevitAddIns><AddIn Type=\"Application\">" + (assembly ? "<Assembly>SampleApp\\SampleApp.dll</Assembly>" : "") + "<FullClassName>SampleApp.SampleApplication</FullClassName></AddIn></RevitAddIns>");
                files.Add("SampleApp.addin");
            }
            if (dtx)
            {
                File.WriteAllText(Path.Combine(folder, "PackageContents.dtx"),
                    "<Package><Parameters><Parameter Key=\"RibbonTabName\" Value=\"Sample Tools\" /></Parameters><Components>" +
                    $"<Component VersionMinor=\"{minor}\" VersionBuild=\"0\"><Definition Id=\"SAMPLE\" VersionMajor=\"20\" /><Parameters>" +
                    $"<Parameter Key=\"AppGuid\" Value=\"{SampleGuid}\" /><Parameter Key=\"AppShortName\" Value=\"SBF\" /><Parameter Key=\"RibbonTabName\" Value=\"Sample Tools\" />" +
                    "<Parameter Key=\"DocableMenuClass\" Value=\"SampleApp.SampleMenu\" /><Parameter Key=\"AppCommercialType\" Value=\"Free\" />" +
                    "</Parameters></Component></Components></Package>");
                files.Add("PackageContents.dtx");
            }
            // Product Id "*" and a new UpgradeCode give each build its own identity; INSTALLDIR
            // puts every file in Program Files/SampleApp, the path the install tests check.
            var wxs = "<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\">" +
                      $"<Product Id=\"*\" Name=\"Sample\" Language=\"1033\" Version=\"{version}\" Manufacturer=\"Northwind Software\" UpgradeCode=\"{Guid.NewGuid()}\">" +
                      $"<Package Compressed=\"yes\" /><Media Id=\"1\" Cabinet=\"app.cab\" EmbedCab=\"{(embedCab ? "yes" : "no")}\" />" +
                      "<Directory Id=\"TARGETDIR\" Name=\"SourceDir\"><Directory Id=\"ProgramFilesFolder\"><Directory Id=\"INSTALLDIR\" Name=\"SampleApp\">" +
                      "<Component Id=\"Main\" Guid=\"*\">" + string.Concat(files.Select((f, i) => $"<File Id=\"f{i}\" Source=\"{f}\" />")) + "</Component>" +
                      "</Directory></Directory></Directory><Feature Id=\"Complete\" Level=\"1\"><ComponentRef Id=\"Main\" /></Feature></Product></Wix>";
            File.WriteAllText(Path.Combine(folder, "app.wxs"), wxs);
            // The working directory is the staging folder, so the relative Source names and
            // app.wxs resolve; the MSI lands in installers, which the store serves.
            using (var wixl = Process.Start(new ProcessStartInfo("wixl", $"-o \"{Path.Combine(StoreFolder, "installers", fileName)}\" app.wxs") { WorkingDirectory = folder, UseShellExecute = false }))
            {
                wixl.WaitForExit();
                // A failed wixl run fails the fixture's construction, and with it every test in
                // the collection.
                Assert.Equal(0, wixl.ExitCode);
            }
        }

        public void Dispose()
        {
            // Store may already be null after StopStore; the temp folder, build folders included,
            // is deleted in any case.
            Store?.Dispose();
            Directory.Delete(StoreFolder, true);
        }
    }
}
