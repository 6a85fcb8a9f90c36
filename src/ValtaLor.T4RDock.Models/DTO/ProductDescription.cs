/*
 * Carries one catalog product in serialized form: identity, links, commerce type, toolbar
 * placement, and child product and feature lists kept as plain strings. Flags and numbers such as
 * IsRootProduct, Size and TrialType stay text. Guid and AppShortNameInternal expose lower-cased
 * views, so differently cased spellings of one key compare equal.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValtaLor.T4RDock.Models.DTO
{
    public class ProductDescription
    {
        private string _guid;

        /// <summary>
        /// Stores the value as given but reads it back lower-cased, so "AB12" is returned as "ab12"
        /// and null stays null; a serializer that reads the getter writes the lower-cased form.
        /// </summary>
        public string Guid { get => _guid?.ToLower(); set => _guid = value; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string AppShortName { get; set; }

        [XmlIgnore]
        public string AppShortNameInternal { get => AppShortName?.ToLower(); }

        public string Description { get; set; }

        public string Version { get; set; }

        public string IconUrl { get; set; }

        public string InstallerUrl { get; set; }

        public string BuyAppUrl { get; set; }

        public string WhatsNewUrl { get; set; }

        public string HelpUrl { get; set; }

        public string AboutProductUrl { get; set; }

        public string ProductCommerceType { get; set; }

        public string RevitToolbarTabName { get; set; }

        public string RevitToolbarPanelName { get; set; }

        public string Date { get; set; }

        public List<string> Products { get; set; }

        public List<string> Features { get; set; }

        public string IsRootProduct { get; set; }

        public string Size { get; set; }

        public string Changelog { get; set; }

        public string ShortDescription { get; set; }

        public string TrialType { get; set; }

        /// <summary>
        /// Json.NET maps this property to the JSON key "hash" instead of its own name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hash")]
        public string VersionHash { get; set; }

        public string VideoUrl { get; set; }

        public override string ToString()
        {
            return $"Name - {Name}, AppShortName - {AppShortName}";
        }
    }
}
