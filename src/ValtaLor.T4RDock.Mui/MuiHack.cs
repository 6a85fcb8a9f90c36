/*
 * Declares an empty public class holding only a parameterless constructor.
 */
namespace ValtaLor.T4RDock.Mui
{
    public class MuiHack
    {
        public MuiHack()
        {
        }
    }
}
