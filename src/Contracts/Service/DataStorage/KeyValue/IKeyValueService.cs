/*
 * Reads, writes and deletes the signed-in player's key-value entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue
{
    public interface IKeyValueService
    {
        /// <summary>
        /// A single string argument binds here and yields GetResult, because C# prefers a normal
        /// overload over the expanded params form.
        /// </summary>
        Task<GetResult> Get(string key);
        Task<GetAllResult> Get(params string[] keys);
        /// <summary>
        /// Any other key collection, such as a List&lt;string&gt;, binds here; both multi-key
        /// overloads return GetAllResult.
        /// </summary>
        Task<GetAllResult> Get(IEnumerable<string> keys);
        Task<GetAllResult> GetAll();
        Task<Contracts.Result> Set(string key, string value);
        /// <summary>
        /// An Entry made with the one- or two-argument constructor has a null Timestamp, because
        /// only the three-argument constructor sets it.
        /// </summary>
        Task<Contracts.Result> Set(Entry entry);
        Task<Contracts.Result> Set(IEnumerable<Entry> entries);
        Task<Contracts.Result> Set(Dictionary<string, string> keyValuePairs);
        Task<Contracts.Result> Delete(IEnumerable<Entry> entries);
        Task<Contracts.Result> Delete(Entry entry);
        Task<Contracts.Result> Delete(params string[] keys);
        Task<Contracts.Result> Delete(IEnumerable<string> keys);
        Task<Contracts.Result> Delete(string key);
        Task<Contracts.Result> DeleteAll();
    }
}
