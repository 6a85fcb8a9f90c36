/*
 * Reads and writes the distributor base address kept in SpAgent configuration, and returns an
 * empty string when none is set.
 */
using Sp.Agent;
using System;
using ValtaLor.Utilities;

namespace ValtaLor.T4RDock.Activation
{
    public static class DistributorConfigurationRepository
    {
        public static string Load()
        {
            var baseUri = SpAgent.Configuration.DistributorBaseUri;
            return baseUri == null ? string.Empty : baseUri.ToString();
        }

        public static void Save(NLM.NLMViewModel model)
        {
            SpAgent.Configuration.DistributorBaseUri = model.HasValidDistributorUrl(null) ? new Uri(model.DistributorUrl) : null;
        }

        public static void Save(string distributorUrl)
        {
            // An invalid URL leaves the stored address unchanged, unlike the model overload, which
            // clears it.
            if (UriUtils.IsValidDistributorUrl(distributorUrl))
                SpAgent.Configuration.DistributorBaseUri = new Uri(distributorUrl);
        }
    }
}
