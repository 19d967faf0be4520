/*
 * Progress event of an install: its InstallStage, a float progress value, and the repository, app,
 * folder, version and reference involved.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Events.Download
{
    public interface IInstallProgressEvent
    {
        Guid EventId { get; }
        InstallStage CurrentStage { get; }
        float Progress { get; }
        string RepositoryName { get; }
        string AppName { get; }
        string InstallFolder { get; }
        string InstallingVersion { get; }
        string Reference { get; }
    }
}
