/*
 * Mod states; default(ModState) is Published, the first member, not Unknown.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ModState
    {
        Published,
        Publishing,
        Disabled,
        Removed,
        Rejected,
        AutoBlocked,
        Final,
        Unknown
    }
}
