/*
 * Five licence area kinds with implicit values 0 to 4; ATT is the default.
 */
namespace OBBEBEX.Enums
{
    public enum LicenceAreaType
    {
        ATT, ADLL, ADRS2, ADRS6, ADRS1345
    }
}
