/*
 * Turns a license item into an activation request: client data comes from the repository, the
 * computer ID from the machine name, and the key and license flags from the item. Each load or
 * copy step has an empty catch, so a failure leaves that part unset and mapping continues.
 */
using System;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Activation
{
    public class LicenseMapper : IMapper<LicenseItemModel, LicenseRequestModel>
    {
        private IRepository<ClientInfoProvider> _clientInfoProvider;

        public LicenseMapper(IRepository<ClientInfoProvider> clientInfoProvider)
        {
            _clientInfoProvider = clientInfoProvider;
        }

        public LicenseRequestModel Map(LicenseItemModel license)
        {
            var requestLicence = new LicenseRequestModel();
            try
            {
                requestLicence.ClientData = _clientInfoProvider.Load().ClientInfo;
            }
            catch
            {

            }

            try
            {
                // Runs after the client data load, so it replaces any stored ID; if ClientData is
                // null, the exception is swallowed.
                requestLicence.ClientData.ComputerID = Environment.MachineName;
            }
            catch
            {

            }

            // A null license gives a null key instead of throwing.
            requestLicence.ActivationKey = license?.ActivationKey;

            if(license != null)
            {
                try
                {
                    requestLicence.LicenseType = license.LicenseType;
                    requestLicence.ValidUntil = license.ValidUntil;
                    requestLicence.IsTrial = license.IsTrial;
                    requestLicence.IsSubscription = license.IsSubscription;
                    requestLicence.IsNetworkLicence = license.IsNetworkLicence;
                }
                catch
                {

                }
            }

            return requestLicence;
        }
    }
}
