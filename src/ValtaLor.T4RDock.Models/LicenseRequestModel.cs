using System;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// What a licence request (a trial) sends to the licence server
    /// </summary>
    public class LicenseRequestModel
    {
        /// <summary>
        /// The licence fields repeat those of LicenseItemModel. ClientData is the only addition.
        /// </summary>
        public ClientInfoModel ClientData { get; set; }

        public string ActivationKey { get; set; }

        public LicenseType LicenseType { get; set; }

        public DateTime ValidUntil { get; set; }

        public bool IsTrial { get; set; }

        public bool IsSubscription { get; set; }

        public bool IsNetworkLicence { get; set; }
    }
}
