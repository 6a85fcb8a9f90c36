/*
 * Supplies the vendor, product name and version as compile-time string constants.
 */
namespace Sp.Agent
{
    static class SpProduct
    {
        public const string Vendor = @"Northwind Software";
        public const string Name = @"TOOLS 4 BIM";
        public const string Version = @"2020";
    }
}
