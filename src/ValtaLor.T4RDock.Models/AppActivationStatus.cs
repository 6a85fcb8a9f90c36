/*
 * Enumerates the activation, licensing and availability states an app can report, from
 * non-activated through blocked.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum AppActivationStatus
    {
        NonActivated,
        Trial,
        Free,
        PerpetualLicense,
        Subscription,
        Expired,
        ThirdPartyActivation,
        Valid,
        AdminMessage,
        Blocked,
        Maintanance
    }
}
