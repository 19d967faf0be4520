/*
 * Marks the entry of a mod in a playset (subscribed, work-in-progress or unmanaged).
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public interface IPlaysetModMetaData
    {
    }
}
