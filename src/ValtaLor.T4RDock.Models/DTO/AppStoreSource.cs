/*
 * Bundles one dock record with the product catalog list, which starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValtaLor.T4RDock.Models.DTO
{
    public class AppStoreSource
    {
        public DockModel Dock { get; set; }

        public List<ProductDescription> Products { get; set; } = new List<ProductDescription>();
    }
}
