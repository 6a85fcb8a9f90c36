// Stand-in for the Software Potential licensing client (Sp.Agent) and the licence servers it talks to. It holds no
// licence and always refuses: activation, deactivation, removal, and borrowing or releasing a network licence.
// The distributor (network licence server) address it stores is kept for the session.
using System;
using System.Collections.Generic;

namespace Sp.Agent
{
    public static class SpAgent
    {
        public static AgentConfiguration Configuration { get; } = new AgentConfiguration();
        public static AgentProduct Product { get; } = new AgentProduct();
    }

    public class AgentConfiguration
    {
        public Uri DistributorBaseUri { get; set; }
    }

    public class AgentLicense
    {
        public string ActivationKey { get; set; }
        public string ProductName { get; set; }
        public DateTime ValidUntil { get; set; }
        public bool IsTrial { get; set; }
        public bool IsSubscription { get; set; }
        public bool IsNetwork { get; set; }
        public bool IsBorrowed { get; set; }
        public DateTime BorrowedUntil { get; set; }
    }

    public class LicenseServerException : Exception
    {
        public LicenseServerException(string message) : base(message) { }
    }

    public class AgentProduct
    {
        public IEnumerable<AgentLicense> Licenses => new AgentLicense[0];

        public void Activate(string activationKey) =>
            throw new LicenseServerException($"The licence server refused the activation key \"{activationKey}\".");

        public void Deactivate(string activationKey) =>
            throw new LicenseServerException($"The licence server refused to deactivate \"{activationKey}\".");

        public bool RemoveLicense(string activationKey) => false;

        public IEnumerable<AgentLicense> GetNetworkLicenses(Uri distributor) => new AgentLicense[0];

        public void Borrow(Uri distributor, string productName) =>
            throw new LicenseServerException(distributor == null ? NoDistributor : $"The network licence server {distributor} refused to lend a licence of {productName}.");

        public void Release(Uri distributor) =>
            throw new LicenseServerException(distributor == null ? NoDistributor : $"The network licence server {distributor} has no borrowed licence to take back.");

        private const string NoDistributor = "No network licence server is set.";
    }
}
