/*
 * One path/value item of the JSON array sent as the body of a key-value Set PUT.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Request
{
    [Preserve]
    internal class KeyValuePairsRequest
    {
        [Preserve]
        public string path { get; set; }
        [Preserve]
        public string value { get; set; }
    }
}
