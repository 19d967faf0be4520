/*
 * Plain data for a mod download: its id, version, name, repository and thumbnail paths,
 * screenshots, and size.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class ModDownloadMetadata
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string RepositoryPath { get; set; }
        public string ThumbnailPath { get; set; }
        public List<Screenshot> Screenshots { get; set; }
        public ulong Size { get; set; }
    }
}
