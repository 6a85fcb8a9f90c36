/*
 * Exercises the product detail view and the views around it: navigation, recent packs, menu
 * commands run through Revit's Idling, the ribbon panel, startup and shutdown calls into the
 * installed sample assembly, trial notices, support e-mails, the connection check and command
 * enablement. Both the UIApplication and the UIControlledApplication wrapping it are kept: one to
 * raise Idling, the other to compare with the application a command ran in. The sample assembly's
 * static fields are read by reflection through AppModel.Assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Prism.Events;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Data.Repositories;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Services.Installation;
using ValtaLor.T4RDock.UI.AppExternalBehaviour;
using ValtaLor.T4RDock.UI.ViewModels;
using ValtaLor.T4RDock.UI.ViewModels.Notification;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    [Collection("Dock")]
    public class ProductDetailTests
    {
        private readonly DockFixture _fixture;
        private readonly EventAggregator _events = new EventAggregator();
        private readonly List<string> _errors = new List<string>();
        /// <summary>
        /// Kept so tests can check by reference that SampleCommand ran with this application.
        /// </summary>
        private readonly UIApplication _revit = new UIApplication();
        private readonly UIControlledApplication _revitStartup;
        private readonly MainViewModel _main;

        public ProductDetailTests(DockFixture fixture)
        {
            _fixture = fixture;
            _fixture.Reset();
            _revitStartup = new UIControlledApplication(_revit);
            _main = DockFixture.CreateDock(_events, _revitStartup, _errors);
        }

        private ProductDetailViewModel InstallSmartBrowser() => DockFixture.Install(_events, _main, "Smart Browser Freelance");

        /// <summary>
        /// Reads a public static field of a SampleApp type; an unknown type or field makes GetType
        /// or GetField return null and the call throw.
        /// </summary>
        private static object SampleStatic(System.Reflection.Assembly assembly, string type, string field) =>
            assembly.GetType("SampleApp." + type).GetField(field).GetValue(null);

        [Fact]
        public void TheDockNavigatesBetweenItsViews()
        {
            var apps = (AppsViewModel)_main.CurrentViewModel;
            // The catalogue's products in the order the apps view shows them.
            Assert.Equal(new[] { "Smart Browser Freelance", "Sample Pro", "No Addin", "No Dtx", "Missing Installer", "Bad Addin", "Sample Suite" }, apps.Products.Select(p => p.Name));

            // Index 1 is Sample Pro.
            apps.OpenProductCommand.Execute(apps.Products[1]);
            var detail = (ProductDetailViewModel)_main.CurrentViewModel;
            Assert.Equal("Sample Pro", detail.CurrentProduct.Name);
            detail.ManageAllLicensesCommand.Execute(null);
            Assert.Same(_main.ActivationViewModel, _main.CurrentViewModel);

            detail.BackToAllAppsCommand.Execute(null);
            Assert.IsType<AppsViewModel>(_main.CurrentViewModel);
            // The detail's command still works after the view has gone back to the apps list.
            detail.OpenSmartBrowserFreeCommand.Execute(null);
            Assert.Equal("Smart Browser Freelance", ((ProductDetailViewModel)_main.CurrentViewModel).CurrentProduct.Name);
        }

        [Fact]
        public void OpeningARecentlyUsedPackRecordsItFirst()
        {
            var detail = InstallSmartBrowser();

            detail.OpenAppCommand.Execute(detail.CurrentProduct);

            Assert.Equal("Smart Browser Freelance", _main.RecentProducts.RecentlyUsedPacks.First().Name);
            Assert.Equal(detail.CurrentProduct.Guid, RecentlyUsedAppsOrderProvider.ConstructRepository().Load().PackGuids.First());
        }

        [Fact]
        public void AMenuItemRunsTheAppsCommandThroughTheExternalEvent()
        {
            var app = InstallSmartBrowser().CurrentProduct.Features.Single();
            var detail = (ProductDetailViewModel)_main.CurrentViewModel;

            detail.MenuItemSelectedCommand.Execute(app.Menu.Items.Single());
            // Before Idling is raised the command has not run with _revit.
            Assert.NotSame(_revit, SampleStatic(app.Assembly, "SampleCommand", "RanIn"));
            // Raising Idling is what lets the queued command run with _revit.
            _revitStartup.RaiseIdling();

            Assert.Same(_revit, SampleStatic(app.Assembly, "SampleCommand", "RanIn"));
        }

        [Fact]
        public void TogglingTheRibbonCreatesTheAppsPanelThenHidesIt()
        {
            var detail = InstallSmartBrowser();
            var app = detail.CurrentProduct.Features.Single();

            detail.ToggleRevitRibbonCommand.Execute(app);
            // The tab name comes from the dtx RibbonTabName.
            var panel = _revit.GetRibbonPanels("Sample Tools").Single(p => p.Name == "Smart Browser");
            Assert.True(panel.Visible);
            Assert.Equal("Sample command", panel.GetItems().Single().ItemText);

            detail.ToggleRevitRibbonCommand.Execute(app);
            Assert.False(panel.Visible);
            // The second toggle hides the panel and stores "False", as a string, in the app's
            // registry key.
            Assert.Equal("False", Registry.CurrentUser.OpenSubKey(RegistryController.GetAppKeyPath(DockFixture.SampleGuid)).GetValue("CreateRevitToolbar"));
        }

        [Fact]
        public void InstalledAppsStartWithRevitAndShutDownWithIt()
        {
            InstallSmartBrowser();
            var installedApps = new InstalledAppRepository(_events);
            // Only the counters' relation is checked, so values left from earlier loads do not
            // matter.
            new Start().TryToCallOnStartupForLoadedApps(_revitStartup, installedApps);
            var assembly = installedApps.GetAllProducts().Single().Features.Single().Assembly;
            var started = (int)SampleStatic(assembly, "SampleApplication", "Started");
            var stopped = (int)SampleStatic(assembly, "SampleApplication", "Stopped");

            // Shutdown must raise Stopped by exactly one.
            new AppStartupShutdownBehaviour(assembly).TryCallOnShutdown(_revitStartup);

            Assert.True(started > stopped);
            Assert.Equal(stopped + 1, (int)SampleStatic(assembly, "SampleApplication", "Stopped"));
        }

        [Fact]
        public void ATrialNotificationSaysTheDaysLeftOrThatItEnded()
        {
            // Both dates count from today: five days ahead gives the days left, one day back gives
            // the ended text.
            Assert.Equal("The trial of Sample Pro ends in 5 days.", new TrialNotificationViewModel(_events, DateTime.Today.AddDays(5), "Sample Pro").Text);
            Assert.Equal("The trial of Sample Pro has ended.", new TrialNotificationViewModel(_events, DateTime.Today.AddDays(-1), "Sample Pro").Text);
        }

        [Fact]
        public void ASupportRequestReachesTheStoreAndAnEmptyOneIsNotSent()
        {
            DockFixture.OpenProduct(_events, _main, "Sample Pro");
            _main.HelpCommand.Execute(null);
            var help = (HelpAndSupportViewModel)_main.CurrentView;
            help.EmailAddress = "user@example.com";

            // With the message empty, nothing reaches the store's record.
            help.SendCommand.Execute(null);
            Assert.Empty(_fixture.Store.SupportRequests);

            help.Message = "The command does not start.";
            help.SendCommand.Execute(null);
            // WebStore builds this answer from the Email and Product form fields; Product is the
            // product opened above.
            Assert.Equal("Thank you, user@example.com. Your message about Sample Pro was received.", help.ResponseMessage);
            Assert.Equal("The command does not start.", _fixture.Store.SupportRequests.Single()["Message"]);
            // The form also carries a Vendor field, equal to the Manufacturer the fixture writes
            // into its MSIs.
            Assert.Equal("Northwind Software", _fixture.Store.SupportRequests.Single()["Vendor"]);
        }

        [Fact]
        public void TheConnectionCheckReachesTheStore()
        {
            Assert.True(InternetConnectionService.ServerConnectionAvailable());

            _fixture.StopStore();
            // Cleared again, as Reset does, before the second check; false is expected because the
            // store is stopped.
            InternetConnectionService.WasChecked = false;

            Assert.False(InternetConnectionService.ServerConnectionAvailable());
        }

        [Fact]
        public void InstallAndUninstallAreEnabledOnlyWhenTheyMayRun()
        {
            var detail = DockFixture.OpenProduct(_events, _main, "Smart Browser Freelance");
            Assert.True(detail.InstallProductCommand.CanExecute(null));
            Assert.False(detail.UninstallProductCommand.CanExecute(null));

            detail = InstallSmartBrowser();
            Assert.False(detail.InstallProductCommand.CanExecute(null));
            Assert.True(detail.UninstallProductCommand.CanExecute(null));

            // The group offers both install and uninstall at once.
            var suite = DockFixture.OpenProduct(_events, _main, "Sample Suite");
            Assert.True(suite.InstallProductCommand.CanExecute(null));
            Assert.True(suite.UninstallProductCommand.CanExecute(null));
        }
    }
}
