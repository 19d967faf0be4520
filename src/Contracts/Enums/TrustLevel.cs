/*
 * Session trust levels, numbered with gaps, with Undefined at -1.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum TrustLevel
    {
        Undefined = -1,
        Refresh = 3,
        ThirdParty = 5,
        Full = 9,
    }
}
