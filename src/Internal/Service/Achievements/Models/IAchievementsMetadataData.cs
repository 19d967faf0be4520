/*
 * Read view of the cached definition state: the ETag of the last metadata download.
 */
namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal interface IAchievementsMetadataData
    {
        string MetadataEtag { get; }
    }
}
