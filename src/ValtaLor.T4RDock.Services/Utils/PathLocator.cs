/*
 * Gives the executing assembly's file path and its folder as URIs, caching both in static fields.
 */
using System;
using System.IO;
using System.Reflection;

namespace ValtaLor.T4RDock.Services.Utils
{
    public class PathLocator
    {
        private static Uri _fullAssemblyPath;
        private static Uri _installFolder;

        public static Uri GetAssemblyPath()
        {
            _fullAssemblyPath = new Uri(Assembly.GetExecutingAssembly().Location);
            return _fullAssemblyPath;
        }

        public static Uri GetInstallLocation()
        {
            if (_fullAssemblyPath == null)
            {
                GetAssemblyPath();
            }

            // The trailing backslash marks the URI as a folder, so relative URIs resolved against
            // it land inside that folder rather than beside it.
            _installFolder = new Uri(Path.GetDirectoryName(_fullAssemblyPath.LocalPath) + "\\");
            return _installFolder;
        }
    }
}
