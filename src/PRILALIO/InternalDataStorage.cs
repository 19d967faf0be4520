/*
 * Internal counterpart of data storage: built on the context under the name "DataStorage", and
 * stores itself on that context when a context is present.
 */
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {
        partial class InternalDataStorage : InternalService
        {
            public InternalKeyValueService InternalKeyValue { get; set; }
            public InternalCloudSaveService InternalCloudSave { get; set; }

            public InternalDataStorage(object internalContext) : base("DataStorage", internalContext)
            {
                if (InternalContext != null)
                    InternalContext.InternalDataStorage = this;
            }
        }
    }
}
