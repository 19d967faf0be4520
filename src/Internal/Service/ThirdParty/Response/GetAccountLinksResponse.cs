/*
 * Body of the account links response, holding the connections array read by GetAccountLinks.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.ThirdParty.Response
{
	[Preserve]
	internal class GetAccountLinksResponse : HTTPBodyBase
	{
		[Preserve]
		public AccountLinkResponse[] connections { get; set; }
	}
}
