// Stand-in for the vendor's ValtaLor.Utilities and ValtaLor.MsiAppInstaller libraries: file, link, list and URL
// helpers, the dock's install folders and constants, and the MSI ProductVersion, read by handing on to msiinfo
// (Debian's msitools).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ValtaLor.Utilities
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmptyIList(this IList list) => list == null || list.Count == 0;
    }

    public static class HttpLinkLauncher
    {
        public static void OpenLink(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
                Process.Start(url);
        }
    }

    public static class InputOutputUtils
    {
        public static string GetTemporaryPath() => Path.Combine(Path.GetTempPath(), "TOOLS 4 BIM") + Path.DirectorySeparatorChar;

        public static bool FileExists(string path) => File.Exists(path);

        public static void DeleteFile(string path) => File.Delete(path);
    }

    public static class UriUtils
    {
        public static bool IsValidDistributorUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}

namespace ValtaLor.MsiAppInstaller
{
    public static class AppInstallConstants
    {
        public static string CurrentRevitVersion => "2020";
        public static string FolderDockTools => "DockTools";
        public static string PackIconFolder => "PackIcons";

        public static string GetRootFolderForInstall(bool installInProgramData, Environment.SpecialFolderOption option = Environment.SpecialFolderOption.None) =>
            Path.Combine(Environment.GetFolderPath(installInProgramData ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData, option), "TOOLS 4 BIM");
    }
}

namespace ValtaLor.MsiAppInstaller.Models
{
    public class SettingsModel
    {
        public static bool InstallAppsInProgramData { get; set; }
    }
}

namespace ValtaLor.MsiAppInstaller.Services
{
    public static class AppInstallerFromConfig
    {
        public static string GetProductVersion(string msiPath)
        {
            if (!File.Exists(msiPath))
                throw new FileNotFoundException("Installer not found.", msiPath);
            var start = new ProcessStartInfo("msiinfo", $"export \"{msiPath}\" Property") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var rows = process.StandardOutput.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r').Split('\t'));
                process.WaitForExit();
                return rows.FirstOrDefault(r => r.Length == 2 && r[0] == "ProductVersion")?[1]
                    ?? throw new InvalidDataException(msiPath + " has no ProductVersion.");
            }
        }
    }
}
