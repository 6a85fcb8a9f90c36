/*
 * Lists the license kinds: none, network, standalone, multiple, or test.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum LicenseType
    {
        NoLicense,
        NetworkLicense, 
        StandaloneLicense, 
        MultipleLicenses,
        Test
    }
}
