/*
 * One connection entry of the account links response; its universe maps to a Provider, and unknown
 * ones are skipped.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.ThirdParty.Response
{
	[Preserve]
	
	internal class AccountLinkResponse
	{
		[Preserve]
		public string accountId { get; set; }
		[Preserve]
		public string userid { get; set; }
		[Preserve]
		public string universe { get; set; }
	}
}
