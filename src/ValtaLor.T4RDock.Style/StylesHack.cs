/*
 * Declares an empty class whose constructor does nothing.
 */
namespace ValtaLor.T4RDock.Style
{
    public class StylesHack
    {
        public StylesHack()
        {
        }
    }
}
