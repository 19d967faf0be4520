/*
 * Body shapes returned by key-value reads. GetEntryResponse carries an array of EntryResponse
 * items, each holding path, value and timestamp strings. The service turns each item into an
 * Entry.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Response
{
    [Preserve]
    public class EntryResponse
    {
        [Preserve]
        public string path { get; set; }
        [Preserve]
        public string value { get; set; }
        [Preserve]
        public string timestamp { get; set; }
    }

    [Preserve]
    internal class GetEntryResponse : HTTPBodyBase
    {
        [Preserve]
        public EntryResponse[] entries { get; set; }
    }
}
