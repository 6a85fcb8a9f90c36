/*
 * Describes a release of the dock itself for one Revit version. RevitVersion and AppGUID serialize
 * as XML attributes and the rest as elements. Every field, even IsCriticalUpdate and Size, is
 * plain text that callers must parse. ToString labels an instance by Revit version and release
 * version.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace ValtaLor.T4RDock.Models.DTO
{
    /// <summary>
    /// T4RDock model
    /// </summary>
    public class DockModel
    {
        [XmlAttribute]
        public string RevitVersion { get; set; }

        [XmlAttribute]
        public string AppGUID { get; set; }

        public string Version { get; set; }

        public string Status { get; set; }

        public string InstallerUrl { get; set; }

        public string Description { get; set; }

        public string Date { get; set; }

        public string IsCriticalUpdate { get; set; }

        public string CriticalUpdateMessage { get; set; }

        public string Size { get; set; }

        public string Name { get; set; }

        public string IconUrl { get; set; }

        public string Changelog { get; set; }

        public override string ToString()
        {
            return $"Revit - {RevitVersion}, Version - {Version}";
        }
    }
}
