/*
 * Three categories of local mod: subscribed, work in progress or unmanaged.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum LocalType
    {
        Subscribed,
        WorkInProgress,
        Unmanaged
    }
}
