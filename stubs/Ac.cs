// Stand-in for the vendor's Ac.* libraries: Ac.Products (the XML "dtx" package that describes an app), Ac.Mui
// (translations, falling back to the default text), Ac.Logging (an in-memory log), Ac.AppApi (the interfaces the
// dock's apps implement, their menus, and reading an app's .addin file) and Ac.Dock.AppRemover (what an installation
// left on the machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Ac.AppApi.Models.Menu;
using Autodesk.Revit.UI;

namespace Ac.Products
{
    public class Parameter
    {
        [XmlAttribute] public string Key { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class ComponentDefinition
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public int VersionMajor { get; set; }
    }

    public class Component
    {
        public ComponentDefinition Definition { get; set; }
        [XmlAttribute] public int VersionMinor { get; set; }
        [XmlAttribute] public int VersionBuild { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class ComponentList : List<Component>
    {
        public Component GetComponent(string id) => Find(c => string.Equals(c.Definition?.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The package file an app ships beside its assembly (or one folder above it).</summary>
    public class Package
    {
        public static string FileName => "PackageContents.dtx";

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
        public ComponentList Components { get; set; } = new ComponentList();
        [XmlIgnore] public string LoadedFromFile { get; set; }

        public override string ToString() => $"Package with {Components.Count} component(s) from {LoadedFromFile}";
    }
}

namespace Ac.Mui
{
    /// <summary>Translations are "key=text" lines in [assembly folder]/Mui/[Language]/[assembly name].txt.</summary>
    public static class Localization
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Loaded = new Dictionary<string, Dictionary<string, string>>();

        public static string Language { get; set; } = "en";

        public static string GetString(Assembly assembly, string key, string defaultValue)
        {
            var file = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? "", "Mui", Language, assembly.GetName().Name + ".txt");
            lock (Loaded)
            {
                if (!Loaded.TryGetValue(file, out var texts))
                    Loaded[file] = texts = File.Exists(file)
                        ? File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Replace("\\n", "\n"))
                        : new Dictionary<string, string>();
                return key != null && texts.TryGetValue(key, out var text) ? text : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue) => GetString(Assembly.GetCallingAssembly(), key, defaultValue);

        public static string GetString(string key) => GetString(Assembly.GetCallingAssembly(), key, key);
    }
}

namespace Ac.Logging
{
    public static class CommonMemLog
    {
        private static readonly List<string> Lines = new List<string>();

        public static void WriteLine(string message)
        {
            lock (Lines) Lines.Add(DateTime.Now.ToString("s") + " " + message);
        }
    }
}

namespace Ac.AppApi.Catalog
{
    public static class XmlSerializerUtils
    {
        /// <summary>The text of the first element of that name, such as an .addin file's Assembly.</summary>
        public static string RetrieveXmlElementValue(System.Xml.XmlReader reader, string elementName)
        {
            using (reader)
                return reader.ReadToFollowing(elementName) ? reader.ReadElementContentAsString().Trim() : null;
        }
    }
}

namespace Ac.AppApi.Models.Menu.Enums
{
    public enum AppStartResult { Succeeded, Cancelled, Failed }
}

namespace Ac.AppApi.Models.Menu
{
    public class DockableMenuItem
    {
        public string Text { get; set; }
        public string AssemblyPath { get; set; }
        public string ClassName { get; set; }
    }

    public class DocableMenu
    {
        public List<DockableMenuItem> Items { get; set; } = new List<DockableMenuItem>();
    }
}

namespace Ac.AppApi.Controllers.Interfaces
{
    /// <summary>Implemented by an app's class named in its package (DocableMenuClass): the commands the dock shows.</summary>
    public interface IDocableMenuCreator
    {
        DocableMenu CreateDocableAplicationMenus(UIApplication uiApp);
    }

    public interface ISmartRevitAppWithResult
    {
        Ac.AppApi.Models.Menu.Enums.AppStartResult Start(UIApplication uiApp);
    }
}

namespace Ac.Dock.AppRemover.Model
{
    public static class RegistyConstants
    {
        public static string PathToKeys => @"Software\TOOLS 4 BIM\Dock\InstalledApps";
    }
}

namespace Ac.Dock.AppRemover.Model.Install
{
    /// <summary>What an installation put on the machine.</summary>
    public class InstallInfo
    {
        public List<string> CopiedFiles { get; set; } = new List<string>();
        public List<string> UsedRootFolders { get; set; } = new List<string>();
        public List<string> AddedRegistryKeys { get; set; } = new List<string>();
        public List<string> UsedRootRegistryKeys { get; set; } = new List<string>();

        public static InstallInfo Load(string path, bool ignoreMissingFile, out string message)
        {
            message = "";
            try
            {
                if (!File.Exists(path))
                {
                    if (!ignoreMissingFile) message = "Install information " + path + " was not found.";
                    return null;
                }
                using (var stream = File.OpenRead(path))
                    return (InstallInfo)new XmlSerializer(typeof(InstallInfo)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return null;
            }
        }

        /// <summary>Rebuilds the information from an installed version folder: its files, and the app folder above it.</summary>
        public static InstallInfo LookupForInfo(string installedAppVersionFolder)
        {
            if (!Directory.Exists(installedAppVersionFolder))
                return null;
            var info = new InstallInfo();
            info.CopiedFiles.AddRange(Directory.GetFiles(installedAppVersionFolder, "*", SearchOption.AllDirectories));
            info.UsedRootFolders.Add(Path.GetDirectoryName(installedAppVersionFolder.TrimEnd(Path.DirectorySeparatorChar)));
            return info;
        }
    }
}
