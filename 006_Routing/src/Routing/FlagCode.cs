/*
 * Names thirteen internal int codes. The values are sparse, so casting any other int to FlagCode
 * gives an unnamed value.
 */
namespace Routing
{
    internal enum FlagCode : int
    {
        Flag2 = 2,
        Flag31 = 31,
        Flag32 = 32,
        Flag47 = 47,
        Flag48 = 48,
        Flag151 = 151,
        Flag229 = 229,
        Flag234 = 234,
        Flag235 = 235,
        Flag236 = 236,
        Flag237 = 237,
        Flag238 = 238,
        Flag239 = 239,
    }
}
