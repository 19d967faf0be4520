/*
 * Stage values carried by install progress events and by packaging progress events.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum InstallStage
    {
        PreStepsStarted,
        PatchDownloadStarted,
        PatchDownloadCompleted,
        ApplyOperationsStarted,
        ApplyOperationsCompleted,
        CleanupCompleted
    }

    public enum PackagingStage
    {
        PackagingStarted,
        ZipFileCreated,
        PackagingCompleted
    }
}
