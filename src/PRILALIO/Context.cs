using System;
using System.Collections.Generic;
using System.IO.Compression;

using static PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Context
        {
            public List<ITransferStatus> GetTransfers(ETransferType? transferType = null, ETransferState? state = null, ETransferServiceType? serviceType = null, string transferId = null)
            {
                List<ITransferStatus> all = InternalContext.HTTP.GetTransfers();
                if (!(transferType.HasValue || state.HasValue || serviceType.HasValue || transferId != null))
                {
                    // No filtering the list
                    return all;
                }

                List<ITransferStatus> filtered = new List<ITransferStatus>();
                foreach (var t in all)
                {
                    if (transferType.HasValue && transferType.Value != t.Type)
                    {
                        continue;
                    }
                    if (state.HasValue && t.State != state.Value)
                    {
                        continue;
                    }
                    if (serviceType.HasValue && t.ServiceType != serviceType)
                    {
                        continue;
                    }
                    if (transferId != null && t.Id != transferId)
                    {
                        continue;
                    }
                    filtered.Add(t);
                }
                return filtered;
            }
        }
    }
}
