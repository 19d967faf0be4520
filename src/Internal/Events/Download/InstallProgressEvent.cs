/*
 * Carries one install progress report: the current InstallStage, a float Progress value, and the
 * repository, app, install folder, version and reference strings that identify which install is
 * running.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events.Download;

namespace PRILALIO.SDK.Internal.Events.Download;

public class InstallProgressEvent : IInstallProgressEvent
{
    public Guid EventId { get; set; }
    public InstallStage CurrentStage { get; set; }
    public float Progress { get; set; }
    public string RepositoryName { get; set; }
    public string AppName { get; set; }
    public string InstallFolder { get; set; }
    public string InstallingVersion { get; set; }
    public string Reference { get; set; }
}
