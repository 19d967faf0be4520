/*
 * Gives callers a public data storage entry point whose key-value sub-service hands every call to
 * an internal key-value service and returns that service's task result unchanged. Construction
 * passes one context object to the internal storage and to each sub-service, and each sub-service
 * builds its own internal counterpart from it. The many overloads only reshape arguments into a
 * single key, a key sequence or an entry list before delegating, so the real behaviour, including
 * how empty input is treated, lives in the internal services.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PRILALIO
{
    public static partial class SDK
    {
        public class DataStorage : Service
        {
            InternalDataStorage InternalDataStorage;

            public KeyValueService KeyValue { get; set; }
            public CloudSaveService CloudSave { get; set; }

            internal DataStorage(object context)
            {
                // The internal storage is built before the two sub-services; its constructor
                // stores itself on the context when one is present.
                InternalDataStorage = new InternalDataStorage(context);
                KeyValue = new KeyValueService(context);
                CloudSave = new CloudSaveService(context);
            }

            /// <summary>
            /// Exposes no public operations of its own, only the internal cloud-save counterpart
            /// built from the context.
            /// </summary>
            public class CloudSaveService : Service
            {
                InternalDataStorage.InternalCloudSaveService InternalCloudSave;

                internal CloudSaveService(object context)
                {
                    InternalCloudSave = new InternalDataStorage.InternalCloudSaveService(context);
                }
            }

            public class KeyValueService : Service
            {
                InternalDataStorage.InternalKeyValueService InternalKeyValue;

                public async Task<SDK.Result> Delete(IEnumerable<KeyValueService.Entry> entries)
                {
                    return await InternalKeyValue.Delete(entries);
                }

                /// <summary>
                /// Only the entry's key is sent, so a null entry throws NullReferenceException
                /// before the internal service is reached.
                /// </summary>
                public async Task<SDK.Result> Delete(KeyValueService.Entry entry)
                {
                    return await InternalKeyValue.Delete(entry.Key);
                }

                public async Task<SDK.Result> Delete(params string[] keys)
                {
                    // The cast sends the params array to the internal IEnumerable<string> Delete;
                    // calling Delete() with no arguments passes an empty array.
                    return await InternalKeyValue.Delete((IEnumerable<string>)keys);
                }

                public async Task<SDK.Result> Delete(IEnumerable<string> keys)
                {
                    return await InternalKeyValue.Delete(keys);
                }

                public async Task<SDK.Result> Delete(string key)
                {
                    return await InternalKeyValue.Delete(key);
                }

                public async Task<SDK.Result> DeleteAll()
                {
                    return await InternalKeyValue.DeleteAll();
                }

                public async Task<KeyValueService.Result.Get> Get(string key)
                {
                    return await InternalKeyValue.Get(key);
                }

                public async Task<KeyValueService.Result.GetAll> Get(params string[] keys)
                {
                    // With exactly one string argument, C# picks Get(string) over this params
                    // form, so the caller gets a Result.Get rather than a Result.GetAll.
                    return await InternalKeyValue.Get((IEnumerable<string>)keys);
                }

                public async Task<KeyValueService.Result.GetAll> Get(IEnumerable<string> keys)
                {
                    return await InternalKeyValue.Get(keys);
                }

                public async Task<KeyValueService.Result.GetAll> GetAll()
                {
                    return await InternalKeyValue.GetAll();
                }

                internal KeyValueService(object context)
                {
                    InternalKeyValue = new InternalDataStorage.InternalKeyValueService(context);
                }

                public async Task<SDK.Result> Set(string key, string value)
                {
                    // A single pair is wrapped in a one-element list so that every Set form
                    // reaches the same internal batch Set.
                    return await InternalKeyValue.Set(new List<KeyValueService.Entry> { new KeyValueService.Entry(key, value) });
                }

                public async Task<SDK.Result> Set(KeyValueService.Entry entry)
                {
                    return await InternalKeyValue.Set(new List<KeyValueService.Entry> { entry });
                }

                public async Task<SDK.Result> Set(IEnumerable<KeyValueService.Entry> entries)
                {
                    return await InternalKeyValue.Set(entries);
                }

                public async Task<SDK.Result> Set(Dictionary<string, string> keyValuePairs)
                {
                    // Copies each pair into an Entry in the dictionary's enumeration order; an
                    // empty dictionary sends an empty list, and a null dictionary throws in the
                    // foreach.
                    var entries = new List<Entry>();
                    foreach (var kvp in keyValuePairs)
                    {
                        entries.Add(new Entry(kvp.Key, kvp.Value));
                    }

                    return await InternalKeyValue.Set(entries);
                }
            }
        }
    }
}
