/*
 * Progress record for one upload or download, keyed by type, service type and id, which starts
 * Ongoing with nothing processed. Size can be set only while it is still 0, and processed bytes
 * change only through AddToProcessedBytes. Progress divides processed bytes by size and clamps the
 * result to between 0 and 1: 1500 of 1000 gives 1, and a size of 0 gives 0. StartTime keeps the
 * default DateTime until Start records the current UTC time.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Network.Models
{
    public class TransferStatus : Contracts.Network.ITransferStatus
    {
        public TransferStatus(ETransferType type, ETransferServiceType service, string id)
        {
            this.Type = type;
            this.ServiceType = service;
            this.State = ETransferState.Ongoing;
            this.Id = id;
            this.ProcessedBytes = 0;
        }

        public ETransferType Type { get; }

        public ETransferServiceType ServiceType { get; }

        public ETransferState State { get; set; }

        public string Id { get; }

        public ulong ProcessedBytes { get; private set; }

        public ulong Size { get; private set; }

        public float Progress
        {
            get
            {
                var progress = 0f;

                if (this.Size > 0)
                {
                    progress = ((float)this.ProcessedBytes)/this.Size;
                }

                if (progress < 0)
                {
                    return 0;
                }

                if (progress > 1)
                {
                    return 1;
                }

                return progress;
            }
        }
        
        public DateTime StartTime {
            get;
            private set;
        }

        public void Start()
        {
            this.StartTime = DateTime.UtcNow;
        }

        public void SetSize(ulong size)
        {
            if (this.Size == 0)
            {
                this.Size = size;
            }
        }

        public void AddToProcessedBytes(ulong add)
        {
            this.ProcessedBytes += add;
        }
    }
}
