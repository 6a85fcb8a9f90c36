/*
 * Lists how an app is sold or activated, including free and trial.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum AppCommercialType
    {
        Commercial,
        Free,
        CommercialWithActivation,
        ThirdPartyActivation,
        Trial
    }
}
