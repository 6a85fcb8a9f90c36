/*
 * Keeps flags in DockLoadingSettings.json that start as true and are set to false once the dock or
 * a free tool has been shown. StartFreeToolRegistration clears the three free-tool flags.
 */
using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Data.DataProviders
{
    /// <summary>
    /// What the dock has shown once already
    /// </summary>
    public class DockLoadingSettings
    {
        public bool DockOpenFirstTime { get; set; } = true;

        public bool SmartBrowserFreeOpenFirstTime { get; set; } = true;

        public bool SmartSelectFreeOpenFirstTime { get; set; } = true;

        public bool CutOpeningFreeOpenFirstTime { get; set; } = true;

        public static IRepository<DockLoadingSettings> ConstructRepository()
        {
            return new FileRepository<DockLoadingSettings>("DockLoadingSettings.json");
        }
    }
}
