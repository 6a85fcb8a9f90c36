/*
 * Tests the add-in's service helpers one by one: license mapping, the stored distributor address,
 * Unix time parsing, file naming in application data, a saved settings repository, and reading a
 * web store's JSON answer. Several tests write to stored settings and files, so each one starts
 * from what DockFixture.Reset leaves.
 */
using System;
using System.IO;
using ValtaLor.T4RDock.Activation;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.Utils;
using ValtaLor.T4RDock.Services.WebServices;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    /// <summary>
    /// Sharing the Dock collection with StartupTests gives both classes one DockFixture, and xUnit
    /// does not run their tests in parallel.
    /// </summary>
    [Collection("Dock")]
    public class ServicesTests
    {
        public ServicesTests(DockFixture fixture)
        {
            // xUnit builds a new instance for each test, so this reset runs before every test.
            fixture.Reset();
        }

        [Fact]
        public void TheLicenceMapperSendsTheLicenceWithThisComputer()
        {
            // ComputerID is expected to come from the current machine, so the check compares it
            // with Environment.MachineName.
            var mapper = new LicenseMapper(ClientInfoProvider.ConstructRepository());
            var request = mapper.Map(new LicenseItemModel { ActivationKey = "T4B-1111", LicenseType = LicenseType.NetworkLicense, ValidUntil = new DateTime(2027, 1, 31), IsSubscription = true, IsNetworkLicence = true });

            Assert.Equal(Environment.MachineName, request.ClientData.ComputerID);
            Assert.Equal("T4B-1111", request.ActivationKey);
            Assert.Equal(LicenseType.NetworkLicense, request.LicenseType);
            Assert.Equal(new DateTime(2027, 1, 31), request.ValidUntil);
            // IsTrial was never set on the model, so it must come out false.
            Assert.True(request.IsSubscription && request.IsNetworkLicence && !request.IsTrial);
            // A null model must still give a request, only without a key.
            Assert.Null(mapper.Map(null).ActivationKey);
        }

        [Fact]
        public void OnlyAValidDistributorAddressIsStored()
        {
            DistributorConfigurationRepository.Save("http://licences.example:8080/");
            // This value is not an address, so the save must be ignored and the first value kept.
            DistributorConfigurationRepository.Save("no address");

            Assert.Equal("http://licences.example:8080/", DistributorConfigurationRepository.Load());
        }

        [Fact]
        public void UnixTimeStampsAreParsedAndAnythingElseIsToday()
        {
            // 86400 seconds is one day after the epoch, which gives 2 January 1970 UTC shown in
            // local time.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), DateTimeParser.ConvertUnixTimeStampToDate("86400"));
            Assert.Equal(DateTime.Today, DateTimeParser.ConvertUnixTimeStampToDate("yesterday"));
        }

        [Fact]
        public void AnExistingFileIsKeptDeletedOrGivenAnIndex()
        {
            var path = ApplicationDataUtils.GetFileFullPath("<Log>.txt", FileExistsAction.None);
            File.WriteAllText(path, "x");

            // The bracketed name and the plain name Log.txt are expected to resolve to the same
            // path.
            Assert.Equal(path, ApplicationDataUtils.GetFileFullPath("Log.txt", FileExistsAction.None));
            Assert.True(File.Exists(path));
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "Log1.txt"), ApplicationDataUtils.GetFileFullPath("Log.txt", FileExistsAction.AddIndex));
            Assert.Equal(path, ApplicationDataUtils.GetFileFullPath("Log.txt", FileExistsAction.DeleteOrAddIndex));
            Assert.False(File.Exists(path));
            // DeleteOrAddIndex removed the file, so it is written again before Delete is checked.
            File.WriteAllText(path, "x");
            Assert.Equal(path, ApplicationDataUtils.GetFileFullPath("Log.txt", FileExistsAction.Delete));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ASettingsRepositoryKeepsWhatWasSaved()
        {
            var repository = DockLoadingSettings.ConstructRepository();
            Assert.True(repository.Load().DockOpenFirstTime);

            repository.Save(new DockLoadingSettings { DockOpenFirstTime = false });

            Assert.False(DockLoadingSettings.ConstructRepository().Load().DockOpenFirstTime);
            // The saved object set only DockOpenFirstTime, so this flag keeps its default of true.
            Assert.True(repository.Load().SmartSelectFreeOpenFirstTime);
        }

        [Fact]
        public void TheStoresAnswerGivesItsErrorElseItsMessage()
        {
            var reader = new WebResponseReader();

            // With success 0 the error wins over message, and a body that is not JSON gives an
            // empty string.
            Assert.Equal("No such key", reader.ReadResponseMessage("{\"success\":0,\"error\":\"No such key\",\"message\":\"ignored\"}"));
            Assert.Equal("Sent", reader.ReadResponseMessage("{\"success\":1,\"message\":\"Sent\"}"));
            Assert.Equal("", reader.ReadResponseMessage("<html>502</html>"));
        }
    }
}
