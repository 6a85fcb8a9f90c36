/*
 * Activates a free product pack. It collects the short app names of the pack's features and builds
 * a permanent license record that is not a trial, subscription or network license. It then sends
 * both, with the client info and the label "Free", through a new web request service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaLor.T4RDock.Activation.Services;
using ValtaLor.T4RDock.Models;

namespace ValtaLor.T4RDock.Activation.ActivationControllers
{
    public class FreeToolActivationController
    {
        public void ExecuteFreeToolActivation(ProductModel packToBeActivated, ClientInfoModel clientInfo)
        {
            #region SendingActivation
            var shortNames = new List<string>();
            // A null pack or a null Features collection throws here, before anything is sent.
            shortNames.AddRange(packToBeActivated.Features.Select(s => s.AppShortName).ToList());

            // DateTime.MaxValue gives the license the latest possible end date.
            var licenceItemModel = new LicenseItemModel
            {
                ValidUntil = DateTime.MaxValue,
                IsTrial = false,
                IsSubscription = false,
                IsNetworkLicence = false,
                ProductName = packToBeActivated.Name
            };

            var wrs = new WebRequestService();
            wrs.SendClientInfo(clientInfo, @"Free", licenceItemModel, shortNames);
            #endregion
        }
    }
}
