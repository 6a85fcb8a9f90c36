using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Data.DataProviders
{
    /// <summary>
    /// The client that licence requests and registrations name
    /// </summary>
    public class ClientInfoProvider
    {
        /// <summary>
        /// A new provider names this machine through ClientInfoModel's default.
        /// </summary>
        public ClientInfoModel ClientInfo { get; set; } = new ClientInfoModel();

        public static IRepository<ClientInfoProvider> ConstructRepository()
        {
            return new FileRepository<ClientInfoProvider>("ClientInfo.json");
        }
    }
}
