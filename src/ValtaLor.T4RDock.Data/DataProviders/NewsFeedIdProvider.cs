using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Data.DataProviders
{
    /// <summary>
    /// The news feed the dock has shown
    /// </summary>
    public class NewsFeedIdProvider
    {
        /// <summary>
        /// Has no properties of its own; only its repository file is defined here.
        /// </summary>
        public static IRepository<NewsFeedIdProvider> ConstructRepository()
        {
            return new FileRepository<NewsFeedIdProvider>("NewsFeedId.json");
        }
    }
}
