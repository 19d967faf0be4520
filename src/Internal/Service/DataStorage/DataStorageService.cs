/*
 * Groups the data storage sub-services under one object. The constructor builds a key-value
 * service from the shared context alone and a cloud save service from that same context plus a
 * path factory. Both properties stay settable, so either can be replaced after construction.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;
using PRILALIO.SDK.Internal.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue;

namespace PRILALIO.SDK.Internal.Service.DataStorage
{
    internal class DataStorageService : InternalService, IDataStorageService
    {
        public IKeyValueService KeyValue { get; set; }
        public ICloudSaveService CloudSave { get; set; }

        public DataStorageService(Context context, Util.IPathFactory pathFactory) : base("DataStorage", context)
        {
            KeyValue = new KeyValueService(context);
            CloudSave = new CloudSaveService(context, pathFactory);
        }
    }
}
