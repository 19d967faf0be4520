/*
 * Builds a local playset key by zero-padding the id to seven digits, e.g. 42 becomes
 * "local_0000042".
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class LocalPlaysetKeyExtensions
    {
        public static string GetLocalPlaysetKey(this int id)
        {
            return string.Concat("local_", id.ToString("0000000"));
        }
    }
}
