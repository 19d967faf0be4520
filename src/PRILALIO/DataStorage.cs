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
                InternalDataStorage = new InternalDataStorage(context);
                KeyValue = new KeyValueService(context);
                CloudSave = new CloudSaveService(context);
            }

            public class CloudSaveService : Service
            {
                InternalDataStorage.InternalCloudSaveService InternalCloudSave;

                internal CloudSaveService(object context)
                {
                    InternalCloudSave = new InternalDataStorage.InternalCloudSaveService(context);
                }

                public async Task<SDK.Result> Delete(CloudSaveService.Entry entry)
                {
                    return await InternalCloudSave.Delete(entry.Path);
                }

                public async Task<SDK.Result> Delete(string remotePath)
                {
                    return await InternalCloudSave.Delete(remotePath);
                }

                public async Task<SDK.Result> Delete(IEnumerable<CloudSaveService.Entry> entries)
                {
                    return await InternalCloudSave.Delete(entries);
                }

                public async Task<SDK.Result> Delete(params string[] remotePaths)
                {
                    return await InternalCloudSave.Delete((IEnumerable<string>)remotePaths);
                }

                public async Task<CloudSaveService.Result.Download> Download(string remotePath, string relativePath, string etag = null)
                {
                    return await InternalCloudSave.Download(remotePath, relativePath, etag);
                }

                public async Task<CloudSaveService.Result.ListEntries> ListEntries()
                {
                    return await InternalCloudSave.ListEntries();
                }

                public async Task<CloudSaveService.Result.Upload> Upload(string relativePath, string remotePath, bool @public = false)
                {
                    return await InternalCloudSave.Upload(relativePath, remotePath, @public);
                }

                public class Entry
                {
                    public string Hash { get; set; }
                    public string Path { get; set; }
                    public bool IsPublic { get; set; }
                    public string UserAgent { get; set; }
                    public DateTime? Modified { get; set; }
                    public string Id { get; set; }
                    public bool IsOfficial { get; set; }
                    public string Owner { get; set; }
                    public int ContentLength { get; set; }
                    public string Game { get; set; }
                    public DateTime? Created { get; set; }
                }

                public static class Result
                {
                    public class Download : SDK.Result
                    {
                        public int Size { get; set; }
                        public string Etag { get; set; }
                        public string RelativePath { get; set; }
                    }

                    public class ListEntries : SDK.Result
                    {
                        public List<CloudSaveService.Entry> Entries { get; set; }
                    }

                    public class Upload : SDK.Result
                    {
                        public string Etag { get; set; }
                        public string Url { get; set; }
                    }
                }
            }

            public class KeyValueService : Service
            {
                InternalDataStorage.InternalKeyValueService InternalKeyValue;

                public async Task<SDK.Result> Delete(IEnumerable<KeyValueService.Entry> entries)
                {
                    return await InternalKeyValue.Delete(entries);
                }

                public async Task<SDK.Result> Delete(KeyValueService.Entry entry)
                {
                    return await InternalKeyValue.Delete(entry.Key);
                }

                public async Task<SDK.Result> Delete(params string[] keys)
                {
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
                    var entries = new List<Entry>();
                    foreach (var kvp in keyValuePairs)
                    {
                        entries.Add(new Entry(kvp.Key, kvp.Value));
                    }

                    return await InternalKeyValue.Set(entries);
                }

                public class Entry
                {
                    public string Key { get; set; }
                    public string Value { get; set; }
                    public string Timestamp { get; private set; }

                    public Entry(string key)
                    {
                        Key = key;
                    }

                    public Entry(string key, string value)
                    {
                        Key = key;
                        Value = value;
                    }

                    public Entry(string key, string value, string timestamp)
                    {
                        Key = key;
                        Value = value;
                        Timestamp = timestamp;
                    }
                }

                public static class Result
                {
                    public class Get : SDK.Result
                    {
                        public Entry Entry { get; set; }
                    }

                    public class GetAll : SDK.Result
                    {
                        public List<Entry> Entries { get; set; }
                    }
                }
            }
        }
    }
}
