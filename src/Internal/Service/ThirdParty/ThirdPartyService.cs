/*
 * Lists, links and unlinks the player's third-party accounts against the account backend and keeps
 * the auto-login prompt choice in the player state cache. Public overloads only pick a Provider
 * and forward to the private Link and Unlink or to the internal GetAccountLinks. Each of those
 * logs, checks login, sends a request through the context's builder and parses the response. A
 * successful link sets the prompt state to accepted, and a successful unlink resets it to not
 * shown. Two static helpers convert the prompt state to and from the string keys in one shared
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Internal.Service.ThirdParty.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using Result = PRILALIO.SDK.Contracts.Result;
using GetAccountLinksResult = PRILALIO.SDK.Contracts.Service.ThirdParty.Result.GetAccountLinksResult;

namespace PRILALIO.SDK.Internal.Service.ThirdParty
{
	internal class ThirdPartyService : InternalService, IThirdPartyService
	{
		public INintendoSwitchService NintendoSwitch { get; set; }

		internal ThirdPartyService(Context context) : base("ThirdParty", context)
		{
			// The Switch service shares this service's context.
			NintendoSwitch = new NintendoSwitchService(context);
		}
		
		/// <summary>
		/// With no credential the session token authorizes the call, so the player must be logged
		/// in.
		/// </summary>
		public async Task<GetAccountLinksResult> GetAccountLinks()
		{
			return await GetAccountLinks(null, null).ConfigureAwait(false);
		}

		/// <summary>
		/// A supplied credential authorizes the request and skips the login check.
		/// </summary>
		public async Task<GetAccountLinksResult> GetAccountLinks(ICredential credential)
		{
			return await GetAccountLinks(credential, null).ConfigureAwait(false);
		}

		public async Task SetAutoLoginPromptState(AutoLoginPromptState autoLoginPromptState)
		{
			// Link and Unlink call this only after a successful response.
			await _context.StateCache.Player.SetThirdPartyAutoLoginPromptState(autoLoginPromptState)
				.ConfigureAwait(false);
		}

		public async Task<Result> Link(AppleSignInCredential credential)
		{
			return await Link(Provider.AppleSignIn, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Link(GoogleCredential credential)
		{
			return await Link(Provider.Google, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Link(StadiaCredential credential)
		{
			return await Link(Provider.Stadia, credential, null).ConfigureAwait(false);
		}


		public async Task<Result> Link(NintendoAccountCredential credential)
		{
			return await Link(Provider.NintendoAccount, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Link(
			PsnCredential credential)
		{
			return await Link(Provider.PSN, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Link(XboxLiveCredential credential)
		{
			return await Link(Provider.XboxLive, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Unlink(AppleSignInCredential credential)
		{
			return await Unlink(Provider.AppleSignIn, credential, null).ConfigureAwait(false);
		}
		public async Task<Result> Unlink(GoogleCredential credential)
		{
			return await Unlink(Provider.Google, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Unlink(StadiaCredential credential)
		{
			return await Unlink(Provider.Stadia, credential, null).ConfigureAwait(false);
		}
		public async Task<Result> Unlink(NintendoAccountCredential credential)
		{
			return await Unlink(Provider.NintendoAccount, credential, null).ConfigureAwait(false);
		}

		public async Task<Result> Unlink(PsnCredential credential)
		{
			return await Unlink(Provider.PSN, credential, null).ConfigureAwait(false);
		}
		public async Task<Result> Unlink(XboxLiveCredential credential)
		{
			return await Unlink(Provider.XboxLive, credential, null).ConfigureAwait(false);
		}

		/// <summary>
		/// A fresh SessionToken makes Unlink require login, unlike the credential overloads, where
		/// a non-session credential can authorize the call while logged out.
		/// </summary>
		public async Task<Result> Unlink(Provider provider)
		{
			return await Unlink(provider, new SessionToken(), null).ConfigureAwait(false);
		}

		internal async Task<GetAccountLinksResult> GetAccountLinks(ICredential credential = null,
			FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);

			Log("ThirdParty.GetAccountLinks", LogLevel.L1_Debug, fd);

			bool loggedIn = await _context.GetLoggedIn().ConfigureAwait(false);

			// If no credential is given and the user is not logged in
			// then return a not logged in error.
			if (credential == null && !loggedIn)
			{
				return NotLoggedIn<GetAccountLinksResult>("get the list of linked accounts");
			}
			
			// GET of the connections list; the auth header uses the given credential, or a new
			// SessionToken when none is given.
			PRILALIO.SDK.Network.Models.Response httpResponse = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.GET)
				.SetPath("/accounts/connections/u")
				.SetAuthHeader(credential ?? new SessionToken())
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<GetAccountLinksResponse> responseParser =
				CreateResponseParser<GetAccountLinksResponse>(httpResponse, fd);

			GetAccountLinksResponse parsedResponse = responseParser.GetResponse();

			// On failure the result is returned as parsed, with AccountLinks left unset, and
			// parsedResponse is not read.
			GetAccountLinksResult result = responseParser.GetResultObject<GetAccountLinksResult>();
			
			if (!result.Success)
			{
				return result;
			}

			// A response with no recognised connections still yields an empty list rather than
			// null.
			result.AccountLinks = new List<AccountLink>();

			// Add account links for the connections with valid providers
			foreach (AccountLinkResponse accountLinkResponse in parsedResponse.connections)
			{
				// Connections whose universe maps to Provider.Unknown are skipped; GetProvider is
				// called again to fill the stored Provider.
				if (Provider.Unknown !=
				    accountLinkResponse.universe.GetProvider())
				{
					result.AccountLinks.Add(new AccountLink
					{
						ParadoxUserId = accountLinkResponse.accountId,
						ThirdPartyUserId = accountLinkResponse.userid,
						Provider = accountLinkResponse.universe.GetProvider()
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Null and unrecognised strings give PromptNotShown. The dictionary uses the default
		/// case-sensitive comparer, so "AutoLoginRejected" gives AutoLoginRejected but
		/// "autologinrejected" gives PromptNotShown.
		/// </summary>
		internal static AutoLoginPromptState GetAutoLoginPromptState(string promptState)
		{
			if (promptState == null)
			{
				return AutoLoginPromptState.PromptNotShown;
			}

			return autoLoginPromptStates.ContainsKey(promptState)
				? autoLoginPromptStates[promptState]
				: AutoLoginPromptState.PromptNotShown;
		}

		private async Task<Result> Link(Provider provider, ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);

			Log("ThirdParty.Link", LogLevel.L1_Debug, fd);

			// Unlike Unlink, linking requires login whatever the credential, because the session
			// authorizes the request and the credential travels only in the JSON body.
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				// The credential's type name is appended to the message, or nothing when the
				// credential is null.
				return NotLoggedIn("link a third party account " + credential?.GetType().Name);
			}
			
			PRILALIO.SDK.Network.Models.Response httpResponse = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.PUT)
				.SetPath(GetConnectUrl(provider))
				.SetAuthHeader()
				.SetBody(credential)
				.SetContentType(ContentType.JSON)
				.Send()
				.ConfigureAwait(false);

			Result result = CreateResponseParser(httpResponse, fd).GetResultObject();

			if (result.Success)
			{
				// The cache is updated before the result is returned, so callers see the accepted
				// state once the task completes.
				await SetAutoLoginPromptState(AutoLoginPromptState.AutoLoginAccepted).ConfigureAwait(false);
			}

			return result;
		}

		private async Task<Result> Unlink(Provider provider, ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);

			Log("ThirdParty.Unlink", LogLevel.L1_Debug, fd);

			bool loggedIn = await _context.GetLoggedIn().ConfigureAwait(false);

			// Only the session-token path needs login; any other credential is sent as the auth
			// header instead.
			if (credential is SessionToken && !loggedIn)
			{
				return NotLoggedIn("unlink a third-party account");
			}
			
			PRILALIO.SDK.Network.Models.Response httpResponse = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.PUT)
				.SetPath(GetDisconnectUrl(provider))
				.SetAuthHeader(credential)
				.Send()
				.ConfigureAwait(false);

			Result result = CreateResponseParser(httpResponse, fd).GetResultObject();

			if (result.Success)
				await SetAutoLoginPromptState(AutoLoginPromptState.PromptNotShown).ConfigureAwait(false);

			return result;
		}

		/// <summary>
		/// Maps each provider to its PUT connect path; a provider not listed gives an empty path.
		/// Xbox uses a v2 path.
		/// </summary>
		private string GetConnectUrl(Provider provider)
		{
			switch (provider)
			{
				case Provider.XboxLive:
					return "accounts/xbox/connect/v2";
				case Provider.PSN:
					return "accounts/psn/connect";
				case Provider.NintendoAccount:
					return "accounts/nintendo/connect";
				case Provider.AppleSignIn:
					return "accounts/apple/connect";
				case Provider.Google:
					return "accounts/google/connect";
				case Provider.Stadia:
					return "accounts/stadia/connect";
				default:
					return "";
			}
		}

		/// <summary>
		/// Disconnect paths mirror the connect paths, without a versioned Xbox path, and a provider
		/// not listed gives an empty path.
		/// </summary>
		private string GetDisconnectUrl(Provider provider)
		{
			switch (provider)
			{
				case Provider.PSN:
					return "accounts/psn/disconnect";
				case Provider.XboxLive:
					return "accounts/xbox/disconnect";
				case Provider.NintendoAccount:
					return "accounts/nintendo/disconnect";
				case Provider.AppleSignIn:
					return "accounts/apple/disconnect";
				case Provider.Google:
					return "accounts/google/disconnect";
				case Provider.Stadia:
					return "accounts/stadia/disconnect";
				default:
					return "";
			}
		}

		internal async Task<GetThirdPartyProfilesResult> GetGamerDisplayNames(List<ulong> thirdPartyUserIds,
			FlowData flowData = null)
		{
			new FlowData(flowData);

			_context.Log("Thirdparty.GetGamerDisplayNames", LogLevel.L0_Info);

			// Sends no request and returns a failed result with NoProfile on every call.
			return new GetThirdPartyProfilesResult
			{
				Success = false,
				Error = new Contracts.Error(Errors.NotFound.NoProfile, "No third-party profiles can be fetched on the current platform", string.Empty),
			};
		}
		
		/// <summary>
		/// Shared by both conversion helpers. PromptNotShown is stored under
		/// "AutoLoginPromptNotShown", not under the enum member's own name.
		/// </summary>
		private static readonly Dictionary<string, AutoLoginPromptState> autoLoginPromptStates =
			new Dictionary<string, AutoLoginPromptState>
			{
				{"AutoLoginAccepted", AutoLoginPromptState.AutoLoginAccepted},
				{"AutoLoginRejected", AutoLoginPromptState.AutoLoginRejected},
				{"AutoLoginPromptNotShown", AutoLoginPromptState.PromptNotShown}
			};

		/// <summary>
		/// Reverse lookup by scanning the pairs; each state appears once, so the first match is the
		/// only one. AutoLoginAccepted gives "AutoLoginAccepted", and a state not in the table
		/// falls back to "AutoLoginPromptNotShown".
		/// </summary>
		internal static string GetAutoLoginPromptState(AutoLoginPromptState promptState)
		{
			string state = "AutoLoginPromptNotShown";
			foreach (KeyValuePair<string, AutoLoginPromptState> pair in autoLoginPromptStates)
			{
				if (pair.Value == promptState)
				{
					return pair.Key;
				}
			}

			return state;
		}
	}
}
