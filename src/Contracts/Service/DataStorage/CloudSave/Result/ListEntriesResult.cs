/*
 * Result of listing the player's cloud saves.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
    public class ListEntriesResult : Contracts.Result
    {
        public List<Entry> Entries { get; set; }
    }
}
