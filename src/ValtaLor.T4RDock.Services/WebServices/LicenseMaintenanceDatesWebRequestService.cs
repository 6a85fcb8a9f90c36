/*
 * Fetches maintenance dates for a list of license codes from the store as JSON. The codes are
 * appended to the base URL as repeated codes[] query items. A reachability probe runs first, and
 * only if it succeeds within three seconds is the full request made and its GZip-capable response
 * deserialized.
 */
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Themes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace ValtaLor.T4RDock.Services.WebServices
{
    public class LicenseMaintenanceDatesWebRequestService
    {
        public List<MaintenanceLicenseModel> GetMaintenanceDates(object data)
        {
            try
            {
                // Anything other than a List<string> becomes null and fails at the loop, which the
                // outer catch turns into a null result.
                List<string> codesList = data as List<string>;
				string addresRequest = AppStoreSourceConstants.GetMaintenanceDatesUrl();
                foreach (string item in codesList)
                {
                    // For codes A and B this appends codes[]=A&codes[]=B&.
                    addresRequest += "codes[]=" + item + "&";
                }



                var connectionTest = Task.Run(() =>
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Proxy = null;
                        using (client.OpenRead(addresRequest))
                        {
                            return true;
                        }
                    }
                });

                // A timeout returns null while the probe keeps running in the background; a probe
                // that throws makes Wait throw, which also ends in null.
                if (connectionTest.Wait(TimeSpan.FromMilliseconds(3000)) == true)
                {
                    HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(addresRequest);
                    wr.AutomaticDecompression = DecompressionMethods.GZip;
                    string text = "";
                    using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        text = reader.ReadToEnd();
                    }

                    return JsonConvert.DeserializeObject<List<MaintenanceLicenseModel>>(text);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
