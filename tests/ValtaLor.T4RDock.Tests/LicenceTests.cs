/*
 * Covers the dock's licensing paths: activation status by commercial type, refused activation keys
 * and trials, one-time registration of the free tool, network licence borrowing, maintenance dates
 * from the store, and distributor address checks. Each test starts after Reset with a new dock, so
 * no licence, setting or registration state carries over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Prism.Events;
using ValtaLor.T4RDock.Activation;
using ValtaLor.T4RDock.Activation.NLM;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.WebServices;
using ValtaLor.T4RDock.UI.ViewModels;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    [Collection("Dock")]
    public class LicenceTests
    {
        private readonly DockFixture _fixture;
        private readonly EventAggregator _events = new EventAggregator();
        private readonly List<string> _errors = new List<string>();
        private readonly MainViewModel _main;

        public LicenceTests(DockFixture fixture)
        {
            _fixture = fixture;
            _fixture.Reset();
            _main = DockFixture.CreateDock(_events, new UIControlledApplication(new UIApplication()), _errors);
        }

        /// <summary>
        /// Queried on each use, so it reflects the current product list.
        /// </summary>
        private ProductModel SamplePro => _main.Products.Single(p => p.Name == "Sample Pro");

        [Fact]
        public void FreeProductsAreFreeAndCommercialOnesWithoutLicenceAreNotActivated()
        {
            var free = _main.Products.Single(p => p.Name == "Smart Browser Freelance");

            Assert.Equal(AppActivationStatus.Free, free.ActivationStatus);
            Assert.Equal(AppActivationStatus.Free, free.Features.Single().ActivationStatus);
            Assert.Equal(AppActivationStatus.NonActivated, SamplePro.ActivationStatus);
            Assert.Equal(AppActivationStatus.NonActivated, SamplePro.Features.Single().ActivationStatus);
            Assert.False(SamplePro.Features.Single().IsAppActivated);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheLicenceServerRefusesAnActivationKey()
        {
            _main.ActivationViewModel.ActivationKey = "T4B-1111";

            // The refusal comes back as a single message, and Sample Pro stays non-activated.
            var messages = await _main.ActivationViewModel.ActivateAppsAsync();

            Assert.Contains("refused", messages.Single());
            Assert.Equal(AppActivationStatus.NonActivated, SamplePro.ActivationStatus);
        }

        [Fact]
        public void OpeningAFreeToolRegistersItOnce()
        {
            // Opening the free product's detail posts a registration that WebStore records as raw
            // JSON.
            var detail = DockFixture.OpenProduct(_events, _main, "Smart Browser Freelance");

            // SBF and Free are also the AppShortName and AppCommercialType in the fixture's dtx.
            Assert.Contains("\"SBF\"", _fixture.Store.Registrations.Last());
            Assert.Contains("\"Free\"", _fixture.Store.Registrations.Last());
            Assert.Same(_main.ActivationViewModel, detail.CurrentTemplate);
            // After the first opening the saved first-time flag is false, and the second opening
            // below must add no registration.
            Assert.False(DockLoadingSettings.ConstructRepository().Load().SmartBrowserFreeOpenFirstTime);
            var registrations = _fixture.Store.Registrations.Count;
            DockFixture.OpenProduct(_events, _main, "Smart Browser Freelance");
            Assert.Equal(registrations, _fixture.Store.Registrations.Count);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheLicenceServerRefusesATrial()
        {
            // WebStore's trial endpoint always answers success 0 with a message containing
            // "refused"; SendTrialRequest must then return false and leave that one message.
            _main.ActivationViewModel.StartTrial("Sample Pro", SamplePro.Guid, TrialType.Commercial);

            Assert.False(await _main.ActivationViewModel.SendTrialRequest());
            Assert.Contains("refused", _main.ActivationViewModel.Messages.Single());
            Assert.Equal(AppActivationStatus.NonActivated, SamplePro.ActivationStatus);
        }

        [Fact]
        public void BorrowingANetworkLicenceIsRefusedAndEndsBorrowing()
        {
            // The saved distributor address must appear in the error, together with the product
            // name.
            DistributorConfigurationRepository.Save("http://licences.example:8080/");
            var detail = DockFixture.OpenProduct(_events, _main, "Sample Pro");

            detail.BorrowLicenseCommand.Execute(null);

            Assert.Contains("http://licences.example:8080/ refused to lend a licence of Sample Pro", _errors.Single());
            // Borrowing mode is switched off again after the refusal.
            Assert.False(detail.IsLicenseBorrowingMode);
        }

        [Fact]
        public void MaintenanceDatesAreReadForTheCodesAsked()
        {
            // WebStore keeps the entries of maintenance.json whose Code was asked for, in the
            // file's order, not the request's.
            var dates = new LicenseMaintenanceDatesWebRequestService().GetMaintenanceDates(new List<string> { "T4B-1111", "T4B-3333" });

            Assert.Equal(new[] { "T4B-1111", "T4B-3333" }, dates.Select(d => d.Code));
            Assert.Equal(new DateTime(2028, 1, 31), dates[1].MaintenanceValidUntil);
        }

        [Fact]
        public void AnInvalidDistributorAddressIsNotSaved()
        {
            // An address without a scheme.
            var form = new NLMViewModel { DistributorUrl = "licences.example" };

            Assert.False(form.SaveCommand.CanExecute(null));
            // Save is called even though the command is disabled; Load returning "" shows nothing
            // was stored.
            DistributorConfigurationRepository.Save(form);
            Assert.Equal("", DistributorConfigurationRepository.Load());
        }
    }
}
