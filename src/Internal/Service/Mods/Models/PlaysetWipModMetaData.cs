/*
 * Holds a work-in-progress mod's playset entry, keyed by a string id, with load order and enabled
 * flag.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public class PlaysetWipModMetaData : IPlaysetModMetaData
    {
        public string Id { get; set; }
        public int LoadOrder { get; set; }
        public bool IsEnabled { get; set; }
    }
}
