using System.Drawing;
using System.IO;
using System.Reflection;

namespace ValtaLor.T4RDock
{
    /// <summary>
    /// The ribbon icons embedded in the add-in (Resources folder)
    /// </summary>
    internal static class ImageResources
    {
        internal static Bitmap not_show__16x16_ => Load("not_show_16x16.png");

        internal static Bitmap not_show__32x32_ => Load("not_show_32x32.png");

        internal static Bitmap show__32x32_ => Load("show_32x32.png");

        internal static Bitmap About_32x32_ => Load("About_32x32.png");

        private static Bitmap Load(string fileName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ValtaLor.T4RDock.Resources." + fileName))
            {
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return new Bitmap(memory);
            }
        }
    }
}
