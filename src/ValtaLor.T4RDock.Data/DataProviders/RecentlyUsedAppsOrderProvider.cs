/*
 * Stores the GUIDs of recently used packs in RecentlyUsedApps.json through a file repository; a
 * new instance starts with an empty list rather than null.
 */
using System.Collections.Generic;
using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Data.DataProviders
{
    /// <summary>
    /// The recently used packs, most recent first
    /// </summary>
    public class RecentlyUsedAppsOrderProvider
    {
        public List<string> PackGuids { get; set; } = new List<string>();

        public static IRepository<RecentlyUsedAppsOrderProvider> ConstructRepository()
        {
            return new FileRepository<RecentlyUsedAppsOrderProvider>("RecentlyUsedApps.json");
        }
    }
}
