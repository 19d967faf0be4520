/*
 * Holds the active playset id, which is nullable and may stay unset.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class PlaysetSettings
    {
        public int? ActivePlaysetId { get; set; }
    }
}
