/*
 * One request header, held as a mutable key and value pair.
 */
namespace PRILALIO.SDK.Network.Models
{
    public class Header
    {
        public string Key;
        public string Value;
    }
}
