/*
 * Switch-specific service that makes no network call: ResolveNetworkIssues returns a failed result
 * with a third-party exception error saying the operation is unsupported on the platform.
 */
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Internal.Service.ThirdParty
{
	internal class NintendoSwitchService : InternalService, INintendoSwitchService
	{
		public NintendoSwitchService(Context context) : base("ThirdParty.Nintendo", context) { }
		
		public Contracts.Result ResolveNetworkIssues()
		{
			return new Contracts.Result
			{
				Error = new Contracts.Error(Errors.InternalError.ThirdPartyException, "Operation unsupported on platform"),
				Success = false
			};
		}
	}
}
