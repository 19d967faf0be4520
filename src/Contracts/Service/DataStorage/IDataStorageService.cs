/*
 * Data storage of the signed-in player: its key-value entries and its cloud saves.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;

namespace PRILALIO.SDK.Contracts.Service.DataStorage
{
    public interface IDataStorageService
    {
        IKeyValueService KeyValue { get; set; }
        ICloudSaveService CloudSave { get; set; }
    }
}
