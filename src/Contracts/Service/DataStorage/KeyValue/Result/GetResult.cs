/*
 * Result of reading one key-value entry.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result
{
    public class GetResult : Contracts.Result
    {
        public Entry Entry { get; set; }
    }
}
