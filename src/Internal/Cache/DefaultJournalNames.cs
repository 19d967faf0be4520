/*
 * Holds fixed journal names as constants: one for playsets, one for mods, and three for
 * per-playset mod lists.
 */
namespace PRILALIO.SDK.Internal.Cache;

internal class DefaultJournalNames
{
    public const string PlaysetJournalName = "playsets";
    public const string ModsJournalName = "mods";
    public const string PlaysetWipMods = "playset_wip_mods";
    public const string PlaysetSubscribedMods = "playset_subscribed_mods";
    public const string PlaysetUnmanagedMods = "playset_unmanaged_mods";
}
