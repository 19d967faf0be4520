/*
 * Result of reading several key-value entries.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result
{
    public class GetAllResult : Contracts.Result
    {
        /// <summary>
        /// Entries holds the key-value Entry type, not the cloud save class of the same name.
        /// </summary>
        public List<Entry> Entries { get; set; }
    }
}
