/*
 * Sync directions; Default is the first member and also Sync's default argument.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum SyncDirection
    {
        Default,
        Downstream,
        Upstream
    }
}
