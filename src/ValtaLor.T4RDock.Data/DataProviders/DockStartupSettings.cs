using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.Data.DataProviders
{
    /// <summary>
    /// Whether the dock was shown when Revit closed
    /// </summary>
    public class DockStartupSettings
    {
        /// <summary>
        /// True on a new instance, so the dock shows by default.
        /// </summary>
        public bool ShowDockOnStartup { get; set; } = true;

        public static IRepository<DockStartupSettings> ConstructRepository()
        {
            return new FileRepository<DockStartupSettings>("DockStartupSettings.json");
        }
    }
}
