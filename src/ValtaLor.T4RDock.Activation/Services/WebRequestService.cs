using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.Logger;
using ValtaLor.T4RDock.Services.WebServices;
using ValtaLor.T4RDock.Themes;

namespace ValtaLor.T4RDock.Activation.Services
{
    /// <summary>
    /// Sends registrations and licence requests to the store
    /// </summary>
    public class WebRequestService
    {
        /// <summary>
        /// Registers the client's use of the apps
        /// </summary>
        /// <returns>true when the store accepted the registration</returns>
        public bool SendClientInfo(ClientInfoModel clientInfo, string activationType, LicenseItemModel license, List<string> appShortNames)
        {
            // The anonymous object's property names become the JSON keys.
            var answer = Post(AppStoreSourceConstants.GetFreeToolRegistrationUrl(), new { ClientInfo = clientInfo, ActivationType = activationType, License = license, AppShortNames = appShortNames });
            // The log prefers the message and falls back to the error, the reverse of the trial
            // request's display.
            LoggerInternal.WriteLine("Registration of " + license?.ProductName + ": " + (answer?.message ?? answer?.error));
            // False when there is no answer or success is anything but 1.
            return answer?.success == 1;
        }

        /// <summary>
        /// Asks the licence server for a trial of the product
        /// </summary>
        public Rootobject SendTrialRequest(LicenseRequestModel request, string productGuid, TrialType trialType)
        {
            // The trial type is sent as its enum name.
            return Post(AppStoreSourceConstants.GetTrialRequestUrl(), new { Request = request, ProductGuid = productGuid, TrialType = trialType.ToString() });
        }

        private static Rootobject Post(string url, object data)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // WebClient errors, such as WebException, are not caught here and reach the
                // caller.
                return JsonConvert.DeserializeObject<Rootobject>(client.UploadString(url, JsonConvert.SerializeObject(data)));
            }
        }
    }
}
