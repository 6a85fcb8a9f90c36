/*
 * Named choices for what to do when a file already exists.
 */
namespace ValtaLor.T4RDock.Services.Utils
{
    public enum FileExistsAction
    {
        None,
        Delete,
        DeleteOrAddIndex,
        AddIndex
    }
}
