/*
 * Two states for something that can be toggled: open or collapsed.
 */
namespace ValtaLor.T4RDock.Classes
{
    public enum ToggleStatus
    {
        Open,
        Collapsed
    }
}
