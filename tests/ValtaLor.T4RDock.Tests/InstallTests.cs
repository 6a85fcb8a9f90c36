/*
 * Drives installing, updating and uninstalling end to end through the dock's view models, against
 * the fixture's store and MSIs. Because xUnit constructs the class anew for each test, Reset and a
 * new dock run before every test. Tests that edit the catalogue build a second dock with its own
 * EventAggregator after the edit, but share the _errors list, so errors from both docks are
 * asserted together. Results are checked on disk under AppsFolder, in the current user's registry
 * and through InstalledAppRepository.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Prism.Events;
using ValtaLor.T4RDock.Data.Repositories;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Services.Installation;
using ValtaLor.T4RDock.UI.ViewModels;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    [Collection("Dock")]
    public class InstallTests
    {
        private readonly DockFixture _fixture;
        private readonly EventAggregator _events = new EventAggregator();
        private readonly List<string> _errors = new List<string>();
        private readonly MainViewModel _main;

        public InstallTests(DockFixture fixture)
        {
            _fixture = fixture;
            _fixture.Reset();
            _main = DockFixture.CreateDock(_events, new UIControlledApplication(new UIApplication()), _errors);
        }

        /// <summary>
        /// Version folders such as 1.0.0 and 2.0.0 sit under this folder, as the assertions below
        /// expect.
        /// </summary>
        private static string AppFolder => Path.Combine(DockFixture.AppsFolder, "2020", "Smart Browser");

        /// <summary>
        /// %2D is an escaped hyphen; WebStore unescapes the request path, so the second row can
        /// still reach SampleApp-1.0.0.msi.
        /// </summary>
        [Theory]
        [InlineData("SampleApp-1.0.0.msi")]
        [InlineData("SampleApp%2D1.0.0.msi")]
        public void InstallingTheFreeProductExtractsReadsAndRegistersItsApp(string installer)
        {
            // The catalogue is edited before the second dock is built.
            _fixture.SetCatalogue(s => s.Replace("SampleApp-1.0.0.msi", installer));
            var events = new EventAggregator();
            var main = DockFixture.CreateDock(events, new UIControlledApplication(new UIApplication()), _errors);
            var detail = DockFixture.Install(events, main, "Smart Browser Freelance");

            Assert.Empty(_errors);
            Assert.True(File.Exists(Path.Combine(AppFolder, "1.0.0", "Program Files", "SampleApp", "SampleApp.dll")));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(RegistryController.GetAppKeyPath(DockFixture.SampleGuid)));
            var installed = new InstalledAppRepository(events).GetInstalledApps().Single();
            // Matches the 1.0.0 MSI's dtx: VersionMajor 20, VersionMinor 1, VersionBuild 0.
            Assert.Equal("20.1.0.0", installed.Version);
            Assert.Equal("SampleApp.dll", installed.AssemblyName);
            Assert.Equal("SampleApp.SampleMenu", installed.ClassName);
            Assert.True(detail.IsProductInstalled);
            Assert.Equal("Smart Browser Freelance", main.DownloadingProductName);

            // The installed AppId.txt is replaced with an id carrying a //PS_RL suffix; the read
            // below must still give SAMPLE, followed twice by the dtx ribbon tab name.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(installed.AssemblyLocation), "AppId.txt"), "SAMPLE//PS_RL");
            Assert.Equal(new[] { "SAMPLE", "Sample Tools", "Sample Tools" }, new ReadAppFromDtx(events).ReadAppsMenuSettings(installed.AssemblyLocation));
        }

        [Fact]
        public void TheCommercialAppThatIsNotActivatedIsNotDownloaded()
        {
            // Sample Pro is commercial and, after Reset, has no licence.
            var detail = DockFixture.Install(_events, _main, "Sample Pro");

            Assert.Empty(_errors);
            Assert.Equal(AppActivationStatus.NonActivated, detail.CurrentProduct.ActivationStatus);
            // A null AppInstallerLocation on its feature shows nothing was fetched.
            Assert.Null(_main.Products.SelectMany(p => p.Features).First(a => a.Name == "Sample Pro App").AppInstallerLocation);
            Assert.Empty(new InstalledAppRepository(_events).GetInstalledApps());
        }

        /// <summary>
        /// Installs Smart Browser Freelance, offers version 20.2.0.0 of its app from the installer, and updates it from the updates view
        /// </summary>
        private MainViewModel UpdateSmartBrowser(string installer)
        {
            DockFixture.Install(_events, _main, "Smart Browser Freelance");
            // Both replacements act on the whole catalogue text, so every occurrence changes.
            _fixture.SetCatalogue(s => s.Replace("20.1.0.0", "20.2.0.0").Replace("SampleApp-1.0.0.msi", installer));
            var events = new EventAggregator();
            var main = DockFixture.CreateDock(events, new UIControlledApplication(new UIApplication()), _errors);
            events.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(UpdatesViewModel) });
            var updates = (UpdatesViewModel)main.CurrentViewModel;

            // Exactly one product must be offered for update before the update runs.
            Assert.Equal("Smart Browser Freelance", updates.ProductsToUpdate.Single().Name);
            updates.UpdateCommand.Execute(null);
            DockFixture.WaitWhileDownloading(main);
            return main;
        }

        [Fact]
        public void ANewerVersionInTheStoreShowsAsUpdateAndUpdatingInstallsIt()
        {
            var main = UpdateSmartBrowser("SampleApp-2.0.0.msi");

            Assert.Empty(_errors);
            Assert.Equal("20.2.0.0", new InstalledAppRepository(_events).GetInstalledApps().Single().Version);
            // Only the 2.0.0 folder is left, so the update removed the 1.0.0 folder.
            Assert.Equal(new[] { "2.0.0" }, Directory.GetDirectories(AppFolder).Select(Path.GetFileName));
            Assert.Empty(((UpdatesViewModel)main.CurrentViewModel).ProductsToUpdate);
        }

        /// <summary>
        /// BadAddin's .addin has no Assembly element; NoCabinet's MSI does not carry its cabinet.
        /// </summary>
        [Theory]
        [InlineData("BadAddin.msi", "Unexpected error occurred")]
        [InlineData("NoCabinet.msi", "Extracting the installers failed")]
        public void AFailedUpdateSaysWhy(string installer, string error)
        {
            UpdateSmartBrowser(installer);

            // A substring match, so messages may hold more text than the expected fragment.
            Assert.Contains(_errors, e => e.Contains(error));
        }

        [Fact]
        public void UninstallingRemovesTheFilesFoldersAndRegistryKey()
        {
            // Uninstalls right after the install, on the same detail view.
            DockFixture.Install(_events, _main, "Smart Browser Freelance").UninstallProductCommand.Execute(null);

            Assert.Empty(_errors);
            Assert.False(Directory.Exists(AppFolder));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RegistryController.GetAppKeyPath(DockFixture.SampleGuid)));
            Assert.Empty(new InstalledAppRepository(_events).GetInstalledApps());
            Assert.False(((ProductDetailViewModel)_main.CurrentViewModel).IsProductInstalled);
        }

        [Fact]
        public void AStoreThatCannotBeReadAfterAnUninstallSaysSo()
        {
            var detail = DockFixture.Install(_events, _main, "Smart Browser Freelance");
            // The store stops after the install, so the dock's later store requests fail.
            _fixture.StopStore();

            detail.UninstallProductCommand.Execute(null);

            Assert.NotEmpty(_errors);
            // The product list ends up empty and at least one error is reported.
            Assert.Empty(_main.Products);
        }

        /// <summary>
        /// Each row pairs a catalogue product with a fragment of the error it must produce.
        /// </summary>
        [Theory]
        [InlineData("Missing Installer", "Could not complete download.")]
        [InlineData("No Addin", "addin file was not found")]
        [InlineData("No Dtx", "Data file")]
        [InlineData("Bad Addin", "Unexpected error occurred")]
        public void AFailedInstallSaysWhy(string product, string error)
        {
            DockFixture.Install(_events, _main, product);

            Assert.Contains(_errors, e => e.Contains(error));
        }
    }
}
