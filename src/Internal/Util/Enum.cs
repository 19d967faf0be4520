/*
 * Parses a string into a value of the enum T, giving T's default value when it does not parse.
 */
namespace PRILALIO.SDK.Internal.Util
{
    internal static class Enum<T> where T : struct
    {
        public static T ParseOrDefault(string value, bool ignoreCase)
        {
            System.Enum.TryParse(value, ignoreCase, out T result);
            return result;
        }
    }
}
