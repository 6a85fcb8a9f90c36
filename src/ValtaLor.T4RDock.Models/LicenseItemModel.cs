using System;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// A licence the client holds or asks for
    /// </summary>
    public class LicenseItemModel
    {
        public string ActivationKey { get; set; }

        public string ProductName { get; set; }

        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// ValidUntil is not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime ValidUntil { get; set; }

        public bool IsTrial { get; set; }

        public bool IsSubscription { get; set; }

        public bool IsNetworkLicence { get; set; }
    }
}
