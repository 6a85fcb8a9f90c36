/*
 * Contract for sending an email request with a data object to a given URL, returning the
 * HttpWebResponse.
 */
using ValtaLor.T4RDock.Models;
using System.Net;

namespace ValtaLor.T4RDock.Services.WebServices
{
    public interface IEmailService
    {
        HttpWebResponse SendEmail(string url, object data);
    }
}
