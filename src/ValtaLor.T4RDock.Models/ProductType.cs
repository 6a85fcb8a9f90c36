/*
 * Classifies catalog entries; LicenseOnly marks placeholders built from unmatched license names.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum ProductType
    {
        ProductGroup,
        Product,
        Feature,
        Dock,
        LicenseOnly
    }
}
