/*
 * Carries a packaging progress update: current stage, progress value, source folder and a
 * reference string, plus a settable event id.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events.Upload;

namespace PRILALIO.SDK.Internal.Events.Upload
{
    public class PackagingProgressEvent: IPackagingProgressEvent
    {
        public Guid EventId { get; set; }
        public PackagingStage CurrentStage { get; set; }
        public float Progress { get; set; }
        public string SourceFolder { get; set; }
        public string Reference { get; set; }
    }
}
