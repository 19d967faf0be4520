/*
 * Playstation is pinned to 9, its position anyway, so Xbox is 10 and Switch is 11.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
		public enum Platform
		{
			Windows,
			Linux,

			MacOS,

			iPhoneOS_Handheld,
			iPhoneOS_Tablet,

			Android_Handheld,
			Android_Tablet,

			Others_Handheld,
			Others_Tablet,

			Playstation = 9,
			Xbox,
			Switch,
		}
}
