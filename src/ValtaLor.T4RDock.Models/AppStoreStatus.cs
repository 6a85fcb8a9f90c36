/*
 * Lists whether an app is available, installed and current, outdated, or upcoming.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum AppStoreStatus
    {
        AvailableInAppStore,
        InstalledOnPcLatest,
        InstalledOnPcNeedsUpdate,
        ComingSoon
    }
}
