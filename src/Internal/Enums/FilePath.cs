/*
 * Named files of the kit's own state, mapped to paths by FileIO.GetPath.
 */
namespace PRILALIO.SDK.Internal.Enums
{
			public enum FilePath
			{
				None,
				SessionId,
				SessionData,
				LegalCache,
				PlayerData,
				ModsData,
				AchievementsMetadata,
				AchievementsImagedata,
				StateCache,
			}
}
