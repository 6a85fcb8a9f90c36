/*
 * Outcome codes for install and uninstall steps; Undefined is the enum's default value.
 */
namespace ValtaLor.T4RDock.Services.Installation
{
    public enum InstallResult
    {
        Undefined,
        Completed,
        Failed,
        Canceled
    }
}
