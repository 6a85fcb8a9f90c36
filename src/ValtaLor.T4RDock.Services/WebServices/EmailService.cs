/*
 * Posts form data with the current Windows credentials and returns the HTTP response, or null when
 * getting the response throws, which includes error status codes. The body is Vendor=<theme
 * vendor>& followed by data.ToString(), so data must render as URL-encoded key=value pairs.
 * Failures while writing the request body propagate to the caller.
 */
using ValtaLor.T4RDock.Themes;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ValtaLor.T4RDock.Services.WebServices
{
    public class EmailService : IEmailService
    {
        public HttpWebResponse SendEmail(string url, object data)
        {
            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Credentials = CredentialCache.DefaultCredentials;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";

            string body = "Vendor=" + ThemeManager.GetVendorValue() + "&" + data.ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            Stream outputStream = request.GetRequestStream();
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Close();

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {  
            }
            return response;

        }
    }
}
