/*
 * Holds one app's catalog entry as an XML-serializable record. AppGUID and AppName serialize as
 * attributes, and the other settable properties serialize as elements. Every value, including
 * Status, RevitVersion, UpdateShortDescription and AppCommerceType, is kept as raw text rather
 * than as the model enums. ToString labels an entry by name and short name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValtaLor.T4RDock.Models.DTO
{
    public class AppDescription
    {
        [XmlAttribute]
        public string AppGUID { get; set; }

        [XmlAttribute]
        public string AppName { get; set; }

        public string AppShortName { get; set; }

        /// <summary>
        /// Derived lower-cased copy of AppShortName that gives a case-folded key, or null when
        /// AppShortName is null; [XmlIgnore] keeps it out of serialized output.
        /// </summary>
        [XmlIgnore]
        public string AppShortNameInternal { get => AppShortName?.ToLower(); }

        public string Status { get; set; }

        public string RevitRibbon { get; set; }

        public string Version { get; set; }

        public string Date { get; set; }

        public string RevitVersion { get; set; }

        public string AboutProductUrl { get; set; }

        public string InstallerUrl { get; set; }

        public string BuyAppUrl { get; set; }

        public string WhatsNewUrl { get; set; }

        public string HelpUrl { get; set; }

        public string IconUrl { get; set; }

        public double UpdateSize { get; set; }

        public string UpdateShortDescription { get; set; }

        /// <summary>
        /// Tags starts empty rather than null, so a new instance can take tags without a null
        /// check.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        public string Description { get; set; } = "";

        public string ToolGroup { get; set; }

        public string AppCommerceType { get; set; }

        public string RevitToolbarPanelName { get; set; }

        public string RevitToolbarTabName { get; set; }

        public override string ToString()
        {
            return $"Name - {AppName}, AppShortName - {AppShortName}";
        }
    }
}
