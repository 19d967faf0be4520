/*
 * Body type for a cloud-save list response. Its lower-case property names are the ones
 * ListEntries reads after parsing. list may be null or empty when no saves exist; ListEntries
 * then returns a successful result with an empty Entries list.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class ListResponse : HTTPBodyBase
    {
        [Preserve]
        public ListEntryResponse[] list { get; set; }
    }

    /// <summary>
    /// One listed save. ListEntries copies its fields onto a CloudSave Entry, passes modified and
    /// created through ParseDateTime, and leaves out private_edit.
    /// </summary>
    [Preserve]
    public class ListEntryResponse
    {
        [Preserve]
        public string etag { get; set; }
        [Preserve]
        public bool private_edit { get; set; }
        [Preserve]
        public string path { get; set; }
        /// <summary>
        /// The @ escapes the C# keyword so that the property itself is named public.
        /// </summary>
        [Preserve]
        public bool @public { get; set; }
        [Preserve]
        public string user_agent { get; set; }
        [Preserve]
        public string modified { get; set; }
        [Preserve]
        public string id { get; set; }
        [Preserve]
        public bool official { get; set; }
        [Preserve]
        public string owner { get; set; }
        [Preserve]
        public int content_length { get; set; }
        [Preserve]
        public string game { get; set; }
        [Preserve]
        public string created { get; set; }
    }
}
