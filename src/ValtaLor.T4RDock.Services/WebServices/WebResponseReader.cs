/*
 * Extracts readable text from a JSON reply with success, error and message fields, read either
 * from a WebResponse body or from a string. The error field wins over message. An unreadable body,
 * invalid JSON, or a reply with neither field yields an empty string.
 */
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace ValtaLor.T4RDock.Services.WebServices
{
    public class WebResponseReader
    {
        public string ReadResponseMessage(WebResponse webResponse)
        {
            try
            {
                StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                string streamContent = reader.ReadToEnd();
                return this.ReadResponseMessage(streamContent);                
            }
            catch
            {
                
            }
            return string.Empty;
        }

        public string ReadResponseMessage(string webResponseMessage)
        {
            string message = string.Empty;
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Rootobject responseMessage = serializer.Deserialize<Rootobject>(webResponseMessage);

                if (responseMessage != null && (!string.IsNullOrWhiteSpace(responseMessage.error)))
                {
                    message = responseMessage.error;
                }
                else if (responseMessage != null && (!string.IsNullOrWhiteSpace(responseMessage.message)))
                {
                    message = responseMessage.message;
                }
            }
            catch
            {
                message = string.Empty;
            }
            return message;
        }
    }

    /// <summary>
    /// Shape of the JSON reply bound by JavaScriptSerializer; success is deserialized but never
    /// read by WebResponseReader.
    /// </summary>
    public class Rootobject
    {
        public int success { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
