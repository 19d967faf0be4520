/*
 * Orders by which IModsService.SetLoadOrder can sort a playset's load order.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum SearchOrder
    {
        Ascending,
        Descending,
        Alphabetical
    }
}
