/*
 * Holds a fixed short code string as a compile-time constant for this namespace.
 */
namespace Sp.Agent.Permutation205Cf
{
    static class Identifiers
    {
        public const string ShortCode = @"205cf";
    }
}
