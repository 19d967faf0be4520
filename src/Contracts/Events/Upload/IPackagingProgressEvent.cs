/*
 * Packaging progress event: its PackagingStage, a float progress value, the source folder and a
 * reference.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Events.Upload
{
    public interface IPackagingProgressEvent
    {
        Guid EventId { get; }
        PackagingStage CurrentStage { get; }
        float Progress { get; }
        string SourceFolder { get; }
        string Reference { get; }
    }
}
