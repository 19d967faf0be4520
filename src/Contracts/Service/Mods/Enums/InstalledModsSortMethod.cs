/*
 * Orders in which the installed mods can be listed.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum InstalledModsSortMethod
    {
        RecentFirst,
        OldestFirst,
        AscendingName,
        DescendingName,
        MostPlaysets,
        LeastPlaysets
    }
}
