/*
 * Describes a playset sync conflict by pairing the online and local copies, each with its id, name
 * and last update time.
 */
using System;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    public class PlaysetSyncConflict
    {
        public PlaysetSyncConflictMetadata OnlinePlayset { get; set; }
        public PlaysetSyncConflictMetadata LocalPlayset { get; set; }
    }

    public class PlaysetSyncConflictMetadata
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
