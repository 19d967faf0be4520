/*
 * Holds an unmanaged mod's playset entry, keyed by its path, with load order and enabled flag.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public class PlaysetUnmanagedModMetaData : IPlaysetModMetaData
    {
        public string Path { get; set; }
        public int LoadOrder { get; set; }
        public bool IsEnabled { get; set; }
    }
}
