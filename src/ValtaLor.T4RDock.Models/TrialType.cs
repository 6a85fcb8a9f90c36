/*
 * Distinguishes a free trial from a commercial one for a product.
 */
namespace ValtaLor.T4RDock.Models
{
    public enum TrialType
    {
        Free,
        Commercial
    }
}
