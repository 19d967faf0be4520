/*
 * Reads, writes and deletes the signed-in player's key-value entries through REST calls on
 * storage/u followed by a namespace segment. Each public method passes a null flow data to an
 * internal overload. The single-key overloads check login, validate the key, log, then build, send
 * and parse one request. Multi-key reads and deletes fan out into concurrent single-key calls and
 * merge their results. A multi-entry write validates every key first and sends all entries
 * together in one PUT. Login and key checks report failure as result objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Request;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue
{

    internal class KeyValueService : InternalService, IKeyValueService
    {
        internal KeyValueService(Context context) : base("DataStorage.KeyValue", context)
        {
        }

        /// <summary>
        /// Every public overload delegates with flowData null, so each call starts from a fresh
        /// FlowData built in the internal method.
        /// </summary>
        public async Task<GetResult> Get(string key) => await Get(key, flowData: null).ConfigureAwait(false);
        public async Task<GetAllResult> Get(params string[] keys) => await Get(keys, flowData: null).ConfigureAwait(false);
        public async Task<GetAllResult> Get(IEnumerable<string> keys) => await Get(keys, flowData: null).ConfigureAwait(false);
        public async Task<GetAllResult> GetAll() => await GetAll(flowData: null).ConfigureAwait(false);
        public async Task<Contracts.Result> Set(string key, string value) =>
            await Set(new List<Entry> {new Entry(key, value)}, flowData: null).ConfigureAwait(false);

        public async Task<Contracts.Result> Set(Entry entry) =>
            await Set(new List<Entry> {entry}, flowData: null).ConfigureAwait(false);

        public async Task<Contracts.Result> Set(IEnumerable<Entry> entries) => await Set(entries, flowData: null).ConfigureAwait(false);

        /// <summary>
        /// Copies the dictionary into Entry objects so it takes the same single-PUT path as the
        /// other Set overloads; an empty dictionary still sends a PUT with an empty array.
        /// </summary>
        public async Task<Contracts.Result> Set(Dictionary<string, string> keyValuePairs)
        {
            var entries = new List<Entry>();
            foreach (var kvp in keyValuePairs)
            {
                entries.Add(new Entry(kvp.Key, kvp.Value));
            }

            return await Set(entries, flowData: null).ConfigureAwait(false);
        }

        public async Task<Contracts.Result> Delete(IEnumerable<Entry> entries) => await Delete(entries, flowData: null).ConfigureAwait(false);
        /// <summary>
        /// Only the entry's key is used; its value and timestamp play no part in the delete.
        /// </summary>
        public async Task<Contracts.Result> Delete(Entry entry) => await Delete(entry.Key, flowData: null).ConfigureAwait(false);
        public async Task<Contracts.Result> Delete(params string[] keys) => await Delete(keys, flowData: null).ConfigureAwait(false);
        public async Task<Contracts.Result> Delete(IEnumerable<string> keys) => await Delete(keys, flowData: null).ConfigureAwait(false);
        public async Task<Contracts.Result> Delete(string key) => await Delete(key, flowData: null).ConfigureAwait(false);
        public async Task<Contracts.Result> DeleteAll() => await DeleteAll(flowData: null).ConfigureAwait(false);

        /// <summary>
        /// Starts one Get(key) per key, all running concurrently. Each goes through the public
        /// wrapper, so it gets its own flow data rather than fd. There is no login check here: with
        /// no keys, no request is made and the result is Success true with an empty list.
        /// </summary>
        internal async Task<GetAllResult> Get(IEnumerable<string> keys, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Read", LogLevel.L0_Info, fd);

            var entries = new List<Entry>();
            var tasks = new List<Task<GetResult>>();
            foreach (var key in keys)
            {
                tasks.Add(Get(key));
            }

            // Task.WhenAll keeps the input order, so results line up with the keys as given.
            var results = await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
            foreach (GetResult r in results)
            {
                // Stops at the first result, in key order, that failed, and returns it converted
                // to GetAllResult; any later results are discarded. Results with no entry are skipped.
                if (!r.Success) return r.CastTo<GetAllResult>();
                if (r.Entry != null) entries.Add(r.Entry);
            }

            return new GetAllResult() {Success = true, Entries = entries};
        }

        /// <summary>
        /// Login is checked before key validity, so a logged-out caller gets the not-logged-in
        /// result even for a malformed key.
        /// </summary>
        internal async Task<GetResult> Get(string key, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
                return NotLoggedIn<GetResult>("retrieve a key value pair");

            if (!IsValidKey(key)) return InvalidKey(key).CastTo<GetResult>();

            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Read", LogLevel.L0_Info, fd);

            // GET on storage/u, then the segment from AddNamespaceToPath, then the key; the key
            // has already passed IsValidKey before it reaches the path.
            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("storage/u")
                .AddNamespaceToPath()
                .AddToPath(key)
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            var parser = CreateResponseParser<GetEntryResponse>(response, fd);
            var getEntryResponse = parser.GetResponse();
            var result = parser.GetResultObject<GetResult>();

            // On failure, or when the server sends no entries, the parsed result is returned with
            // Entry left unset.
            if (!result.Success || getEntryResponse.entries == null || getEntryResponse.entries.Length == 0) return result;

            // Only the first returned entry is used, even if the server sends several.
            EntryResponse entryResponse = getEntryResponse.entries[0];
            result.Entry = new Entry(entryResponse.path, entryResponse.value, entryResponse.timestamp);

            return result;
        }

        /// <summary>
        /// Reads every entry under the namespace with one GET that carries no key segment, so no
        /// key validation is needed.
        /// </summary>
        internal async Task<GetAllResult> GetAll(FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false)) return NotLoggedIn<GetAllResult>("retrieve a key value pair");

            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Get", LogLevel.L0_Info, fd);

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("storage/u")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            var parser = CreateResponseParser<GetEntryResponse>(response, fd);
            var getEntryResponse = parser.GetResponse();
            var result = parser.GetResultObject<GetAllResult>();

            // On failure or an empty entries array, Entries is left as the parser produced it
            // rather than set to an empty list here.
            if (!result.Success || getEntryResponse.entries == null || getEntryResponse.entries.Length == 0) return result;

            result.Entries = new List<Entry>();
            // Entries are copied in the server's order, each keeping its path, value and
            // timestamp.
            foreach (var entryResponse in getEntryResponse.entries)
            {
                var kvpValue = new Entry(entryResponse.path, entryResponse.value, entryResponse.timestamp);
                result.Entries.Add(kvpValue);
            }

            return result;
        }

        /// <summary>
        /// Builds one JSON array of path/value pairs and sends it as a single PUT, so all entries
        /// go in the same request. Entry timestamps are not sent.
        /// </summary>
        internal async Task<Contracts.Result> Set(IEnumerable<Entry> entries, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
                return NotLoggedIn<Contracts.Result>("add a key value pair");

            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Set", LogLevel.L0_Info, fd);

            var jsonObject = new List<KeyValuePairsRequest>();
            foreach (Entry entry in entries)
            {
                // Validation happens while building the body, before any request is made: one bad
                // key, for example "a b" with its unescaped space, aborts the whole batch and
                // nothing is written.
                if (!IsValidKey(entry.Key)) return InvalidKey(entry.Key);

                jsonObject.Add(new KeyValuePairsRequest() {path = entry.Key, value = entry.Value});
            }

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath("storage/u")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .SetBody(jsonObject)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd).GetResultObject();
        }

        /// <summary>
        /// DELETE on the same namespace path with the key appended; login is checked first, then
        /// key format.
        /// </summary>
        internal async Task<Contracts.Result> Delete(string key, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
                return NotLoggedIn<Contracts.Result>("delete a key value pair");

            if (!IsValidKey(key)) return InvalidKey(key);

            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Delete", LogLevel.L0_Info, fd);

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath("storage/u")
                .AddNamespaceToPath()
                .AddToPath(key)
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd).GetResultObject();
        }

        /// <summary>
        /// This method has no login check of its own; each per-key Delete checks login and validity
        /// itself.
        /// </summary>
        internal async Task<Contracts.Result> Delete(IEnumerable<string> keys, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Delete", LogLevel.L0_Info, fd);

            // ToArray forces Select to call Delete for every key, so all deletes start at once;
            // GetResultFromTasks combines their outcomes into the single returned result.
            return await keys.Select(key => Delete(key)).ToArray().GetResultFromTasks().ConfigureAwait(false);
        }

        internal async Task<Contracts.Result> Delete(IEnumerable<Entry> entries, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.Delete", LogLevel.L0_Info, fd);

            // Same fan-out as the key overload, using each entry's key only.
            return await entries.Select(entry => Delete(entry.Key)).ToArray().GetResultFromTasks().ConfigureAwait(false);
        }

        /// <summary>
        /// One DELETE on the namespace path with no key segment, aimed at all of the player's
        /// entries under that namespace rather than at single keys.
        /// </summary>
        internal async Task<Contracts.Result> DeleteAll(FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
                return NotLoggedIn<Contracts.Result>("delete a key value pair");

            var fd = new FlowData(flowData);
            Log("DataStorage.KeyValue.DeleteAll", LogLevel.L0_Info, fd);

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath("storage/u")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd).GetResultObject();
        }

        /// <summary>
        /// A key must be a well-formed relative URI string and must not be blank. "saves/slot1"
        /// passes; whitespace-only text is rejected by the second check.
        /// </summary>
        private static bool IsValidKey(string key)
        {
            return Uri.IsWellFormedUriString(key, UriKind.Relative) && !string.IsNullOrWhiteSpace(key);
        }

        /// <summary>
        /// Returns a base Result with an InvalidFormat error whose message quotes the offending
        /// key; the Get overloads convert it with CastTo.
        /// </summary>
        private static Contracts.Result InvalidKey(string key)
        {
            return new Contracts.Result()
            {
                Success = false,
                Error = new Contracts.Error(Errors.InvalidInput.InvalidFormat,
                    string.Format("Parameter 'key' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", key),
                    "")
            };
        }
    }
}
