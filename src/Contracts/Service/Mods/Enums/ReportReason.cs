/*
 * Reasons a player can pass to IModsService.Report, alongside an optional description.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ReportReason
    {
        Copyright,
        Nudity,
        Violence,
        Harassment,
        Spam,
        Hate,
        DoesNotWork,
        Other
    }
}
