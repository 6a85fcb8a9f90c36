/*
 * Outcome of an activation, where Failed is the default zero value.
 */
namespace ValtaLor.T4RDock.Activation.Services
{
    public enum ActivationResult
    {
        Failed,
        Succeed
    }
}
