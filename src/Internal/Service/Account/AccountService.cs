/*
 * Manages player accounts and sessions against a REST backend: account creation, login and logout,
 * session restore at startup, password reset, and profile reads and updates. Each public method
 * forwards to an internal overload that takes a FlowData, wraps it in a new FlowData, and passes
 * that wrapper down for logging and request building. Every successful login goes through
 * PerformLoginCall and then LoginSucceeded, whether it uses a credential, a cached session or
 * refresh token, or third-party auto login. LoginSucceeded stores the session in the shared
 * context before running the age, legal-document and linked-account checks. Startup tries the
 * cached tokens first, then third-party auto login, and otherwise runs the same checks without a
 * session and reports a logged-out result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Result;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Account.Models;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Internal.Service.Account.Response;
using PRILALIO.SDK.Internal.Service.Account.Result;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Account
{
	/// <summary>
	/// The internal AccountService is the service that takes care of
	/// Account and Session management in the SDK
	/// </summary>
	internal class AccountService : InternalService, IAccountService
	{
		#region constructors
		/// <summary>
		/// Designated constructor.
		/// </summary>
		/// <param name="context">The context to use.</param>
		internal AccountService(Context context) : base("Account", context) { }
		#endregion constructors

		#region public API
		/// <summary>
		/// Create a new account with the given email and password.
		/// The language, country and dateOfBirth is needed for legal requirements.
		/// A logout everywhere will be performed on success.
		/// </summary>
		public async Task<CreateResult> Create(EmailAndPasswordCredential emailAndPassword, Language language, Country country, DateTime dateOfBirth)
		{
			// Bundles the four required values into a CreateAccountInputData, leaving every
			// optional field at its default. It then hands that data to the internal Create with
			// no parent FlowData.
			return await Create(new CreateAccountInputData()
			{
				EmailAndPassword = emailAndPassword,
				Language = language,
				Country = country,
				DateOfBirth = dateOfBirth
			}).ConfigureAwait(false);
		}
		/// <summary>
		/// Create a new account with the given email, password, language, country, dateOfBirth, source, referer
		/// username, marketingPermission and refererAccount. Language, country and dateOfBirth is needed for legal requirements.
		/// A logout everywhere will be performed on success.
		/// </summary>
		public async Task<CreateResult> Create(
			EmailAndPasswordCredential emailAndPassword,
			Language language,
			Country country,
			DateTime dateOfBirth,
			string source = null,
			string referer = null,
			string sourceService = null,
			string campaign = null,
			string medium = null,
			string channel = null,
			string firstName = null,
			string lastName = null,
			string addressLine1 = null,
			string addressLine2 = null,
			string city = null,
			string state = null,
			string zipCode = null,
			string emailTemplate = null,
			string landingUrl = null,
			string refererAccount = null,
			bool marketingPermission = false
			)
		{
			// Copies each argument unchanged into CreateAccountInputData, so optional strings left
			// null and marketingPermission left false go through as given. Conversion to the
			// request body happens later, in the internal Create.
			return await Create(new CreateAccountInputData()
			{
				EmailAndPassword = emailAndPassword,
				Language = language,
				Country = country,
				DateOfBirth = dateOfBirth,
				Source = source,
				Referer = referer,
				SourceService = sourceService,
				Campaign = campaign,
				Medium = medium,
				Channel = channel,
				FirstName = firstName,
				LastName = lastName,
				AddressLine1 = addressLine1,
				AddressLine2 = addressLine2,
				City = city,
				State = state,
				ZipCode = zipCode,
				EmailTemplate = emailTemplate,
				LandingUrl = landingUrl,
				RefererAccount = refererAccount,
				MarketingPermission = marketingPermission
			}).ConfigureAwait(false);
		}
		/// <summary>
		/// Update the account details for the logged in account. All optional fields will be ignored if they are null.
		/// </summary>
		public async Task<Contracts.Result> UpdateDetails(
			Language? language = null,
			Country? country = null,
			DateTime? dateOfBirth = null,
			string firstName = null,
			string lastName = null,
			string addressLine1 = null,
			string addressLine2 = null,
			string city = null,
			string state = null,
			string zipCode = null
			)
		{
			// Null arguments are passed through unchanged as null, and no field is filtered at
			// this step.
			return await UpdateDetails(new UpdateAccountDetailsInputData()
			{
				Language = language,
				Country = country,
				DateOfBirth = dateOfBirth,
				FirstName = firstName,
				LastName = lastName,
				AddressLine1 = addressLine1,
				AddressLine2 = addressLine2,
				City = city,
				State = state,
				ZipCode = zipCode
			}).ConfigureAwait(false);
		}
		/// <summary>
		/// Get the account details
		/// </summary>
		public async Task<GetDetailsResult> GetDetails()
		{
			// Each public method from here down passes a null FlowData to its internal overload,
			// which wraps it in a new FlowData before logging.
			return await GetDetails(null).ConfigureAwait(false);
		}
		/// <summary>
		/// Check if an account exists for the given credential.
		/// </summary>
		public async Task<ExistsResult> Exists(ICredential credential)
		{
			return await Exists(credential, null).ConfigureAwait(false);
		}
		/// <summary>
		/// Login with the given credential.
		/// </summary>
		public async Task<LoginResult> Login(ICredential credential)
		{
			return await Login(credential, null).ConfigureAwait(false);
		}
		/// <summary>
		/// Logout the currently logged in user.
		/// </summary>
		public async Task<Contracts.Result> Logout()
		{
			return await Logout(null).ConfigureAwait(false);
		}
		/// <summary>
		/// Send a password reset email to the given email address.
		/// </summary>
		public async Task<Contracts.Result> ResetPassword(string email)
		{
			return await ResetPassword(email, null).ConfigureAwait(false);
		}
		/// <summary>
		/// Startup the SDK and initialize subsystems.
		/// </summary>
		public async Task<StartupResult> Startup()
		{
			return await Startup(null).ConfigureAwait(false);
		}
		#endregion public API

		#region public methods, used by the SDK only
		/// <summary>
		/// Create a new account with the given input data
		/// </summary>
		internal async Task<CreateResult> Create(CreateAccountInputData inputData, FlowData flowData = null)
		{
			// Each internal method wraps the incoming FlowData in a new one and passes that
			// wrapper to everything it calls, so nested calls such as the Login below receive this
			// flow.
			FlowData fd = new FlowData(flowData);
			Log("Account.Create(EmailAndPassword)", LogLevel.L1_Debug, fd);

			// The account is created through a POST without an auth header. Only the creation
			// status comes back, because PerformCreateCall returns no session.
			Contracts.Result result = await PerformCreateCall(inputData.ToAccountCreateDescRequest(), fd).ConfigureAwait(false);
			if (result.Success)
			{
				// Login
				LoginResult loginResult = await Login(inputData.EmailAndPassword, fd).ConfigureAwait(false);
				// Logging in with the same email and password stores the new session through
				// LoginSucceeded. A non-null login result is returned whether it succeeded or not,
				// so a created account whose login fails comes back as that login's error, not as
				// the create call's success.
				if (loginResult != null)
				{
					return new CreateResult(loginResult);
				}
			}

			// Reached in two cases. If creation failed, this gives the create error as a
			// CreateResult. If the login result was null, it gives the successful create result
			// without session data.
			return result.CastTo<CreateResult>();
		}
		/// <summary>
		/// Update the account details, see (@link UpdateDetails(Language?, Country?, DateTime?, string, string, string, string, string, string, string,) for more info.
		/// </summary>
		internal async Task<Contracts.Result> UpdateDetails(UpdateAccountDetailsInputData inputData, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.UpdateDetails", LogLevel.L1_Debug, fd);

			// Checked before any request is built, so a logged-out caller gets a NotLoggedIn
			// result without a network call.
			if (!await this._context.GetLoggedIn().ConfigureAwait(false))
			{
				return this.NotLoggedIn("update account details");
			}

			// Uses the parameterless SetAuthHeader, unlike the login calls, which pass a
			// credential. The body is built by ToAccountCreateDetailsRequest from the input data.
			Network.Models.Response response = await this.CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.PUT)
				.SetPath("accountdetails")
				.SetAuthHeader()
				.SetBody(inputData.ToAccountCreateDetailsRequest())
				.SetContentType(ContentType.JSON)
				.Send().ConfigureAwait(false);

			// The parsed outcome is returned as is, and no local state is updated after a
			// successful update.
			return this.CreateResponseParser(response, fd, validateContents: true).GetResultObject();
		}
		/// <summary>
		/// Retrieve account details. User must be logged in.
		/// </summary>
		internal async Task<Contracts.Service.Account.Result.GetDetailsResult> GetDetails(FlowData flowData = null)
		{
			// This login check comes before the FlowData is created, so a logged-out call returns
			// without writing the debug log line.
			if (!await this._context.GetLoggedIn().ConfigureAwait(false))
			{
				return this.NotLoggedIn<Contracts.Service.Account.Result.GetDetailsResult>("Get account details");
			}

			FlowData fd = new FlowData(flowData);
			Log("Account.GetDetailsResult", LogLevel.L1_Debug, fd);

			Network.Models.Response response = await this.CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.GET)
				.SetPath("accountdetails")
				.SetAuthHeader()
				.Send().ConfigureAwait(false);

			// One parser yields both the typed response body and the generic result. The body is
			// only mapped into the result after success is confirmed.
			PRILALIOResponseParser<GetDetailsResponse> parser = this.CreateResponseParser<GetDetailsResponse>(response, fd, validateContents: true);
			GetDetailsResponse details = parser.GetResponse();
			Contracts.Service.Account.Result.GetDetailsResult result = parser.GetResultObject<Contracts.Service.Account.Result.GetDetailsResult>();
			if (!result.Success)
			{
				return result;
			}

			// AccountMapper fills the successful result from the response body and is given the
			// context logger and flow data.
			return AccountMapper.FromGetDetailsResponse(result, details, this._context.Logger, fd);
		}
		/// <summary>
		/// Login with the given credential.
		/// A login may return a LegalRequirement error, in which case a logged in state
		/// has persisted but no endpoints, except legal endpoints, may be called.
		/// </summary>
		/// <returns>A user ID and a JWT session token on success</returns>
		internal async Task<LoginResult> Login(ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.Login", LogLevel.L1_Debug, fd);

			// The same call serves every kind of login, including email and password, cached
			// tokens and third-party credentials; only the credential passed in differs.
			InternalLoginResult internalLoginResult = await this.PerformLoginCall(credential, fd).ConfigureAwait(false);
			if (internalLoginResult.Success)
			{
				// Only a successful call reaches LoginSucceeded. That method writes the session
				// into the context and can still return a failure if the legal-document listing
				// fails.
				return await this.LoginSucceeded(internalLoginResult, fd).ConfigureAwait(false);
			}

			// On failure no local state is touched, and the error is carried over into a
			// LoginResult.
			return internalLoginResult.CastTo<LoginResult>();
		}
		/// <summary>
		/// Logout the current user. Will be logged out even if the remote logout fails.
		/// </summary>
		internal async Task<Contracts.Result> Logout(FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.Logout", LogLevel.L1_Debug, fd);

			// When no session is held, the local session is still cleared and NotLoggedIn is
			// returned without calling the backend. The clear keeps the third-party auto-login
			// prompt state.
			if (!await this._context.GetLoggedIn().ConfigureAwait(false))
			{
				// local logout, probably due to corrupt state or error
				await this._context.ClearLoginSession(keepThirdPartyAutoLoginPrompState: true).ConfigureAwait(false);
				return NotLoggedIn("log out from account");
			}

			// The request is built and sent while the session is still held, because the local
			// clearing below only starts after Send completes.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.DELETE)
				.SetPath("accounts/sessions")
				.AddNamespaceToPath()
				.SetAuthHeader()
				.Send().ConfigureAwait(false);

			// Always clean up local session, regardless of error or not 
			await this._context.ClearLoginSession(keepThirdPartyAutoLoginPrompState: true).ConfigureAwait(false);
			// Synced state is cleared along with the session, so nothing cached for this player
			// remains once logout returns, whether the backend call succeeded or failed.
			await this._context.CleanUpSyncedState().ConfigureAwait(false);

			// Parsing happens after the local cleanup, so a parse or remote error cannot leave the
			// player logged in locally. A failure is then relabelled RemoteLogoutFailed, keeping
			// the backend error's details and raw payload.
			Contracts.Result result = CreateResponseParser(response, fd, validateContents: true).GetResultObject();
			if (result.Success)
			{
				return result;
			}

			// Even though we failed to invalidate the session on backend, the player
			// is considered logged out locally, and all cached state cleared.
			return new Contracts.Result()
			{
				Success = false,
				Error = new Error(Errors.InternalError.RemoteLogoutFailed, result.Error.Details, result.Error.Raw)
			};
		}
		/// <summary>
		/// Send a password reset email to the given email address.
		/// </summary>
		internal async Task<Contracts.Result> ResetPassword(string email, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.ResetPassword", LogLevel.L1_Debug, fd);

			// The template name depends only on the configured backend environment; see
			// GetResetPasswordTemplate.
			string template = GetResetPasswordTemplate();
			PasswordResetRequest request = new PasswordResetRequest()
			{
				email = email,
				emailTemplate = template
			};

			// This POST sends no auth header, so a reset can be requested while logged out. The
			// email is passed as given, with no local check for null or format.
			Network.Models.Response response =
							await CreateRequestBuilder(fd)
								.SetRestMethod(RESTMethod.POST)
								.SetPath("accounts/password-reset")
								.SetBody(request)
								.SetContentType(ContentType.JSON)
								.Send().ConfigureAwait(false);

			// The result is returned without touching session state.
			Contracts.Result result = CreateResponseParser(response, fd, validateContents: true).GetResultObject();

			return result;
		}
		/// <summary>
		/// Execute the SDK startup logic, including cache restore and auto third-party login.
		/// </summary>
		internal async Task<StartupResult> Startup(FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.Startup", LogLevel.L1_Debug, fd);

			// Both reads happen before any login attempt. The auto-login prompt state read here is
			// the value every StartupResult reports.
			ISessionData sessionData = await _context.StateCache.GetSessionData().ConfigureAwait(false);
			IPlayerData playerData = await this._context.StateCache.GetPlayerData().ConfigureAwait(false);

			// Either token is enough to try a restore. For example, an empty session token with a
			// stored refresh token still goes to DoDiskSessionStartup, which then uses the refresh
			// token.
			if (!string.IsNullOrEmpty(sessionData.SessionToken) || !string.IsNullOrEmpty(sessionData.RefreshToken))
			{
				// cached state, restore session
				LoginResult diskSessionStartupResult = await DoDiskSessionStartup(fd).ConfigureAwait(false);
				// A null or failed restore falls through to third-party auto login rather than
				// ending startup.
				if (diskSessionStartupResult != null && diskSessionStartupResult.Success)
				{
					return new StartupResult(diskSessionStartupResult, playerData.ThirdPartyAutoLoginPromptState);
				}
			}
			// Third-party persistent session startup requested
			bool shouldTryAutoLogin = 
				this._context.Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt == false ||
				(this._context.Config.ThirdParty.AutoLogin == true && playerData.ThirdPartyAutoLoginPromptState == AutoLoginPromptState.AutoLoginAccepted);
			// Auto login runs when the prompt check is turned off in config, whatever the stored
			// state. It also runs when AutoLogin is on and the player accepted the prompt. For
			// example, with the check on, AutoLogin on and a state other than AutoLoginAccepted,
			// this step is skipped.
			if (shouldTryAutoLogin)
			{
				LoginResult thirdPartyStartupResult = await DoThirdPartyStartup(fd).ConfigureAwait(false);
				// A failed third-party login returns null from DoThirdPartyStartup, and startup
				// continues logged out.
				if (thirdPartyStartupResult != null && thirdPartyStartupResult.Success)
				{
					return new StartupResult(thirdPartyStartupResult, playerData.ThirdPartyAutoLoginPromptState);
				}
			}

			// Check age early because some API's needs it. Legal endpoints do not require age verification.
			AgeCheck ageCheck = new AgeCheck(this._context);
			// From here on no session is held. The age check's return value is not read, so an
			// under-age answer does not change the path taken.
			await ageCheck.IsUserUnderAgeAsync(flowData).ConfigureAwait(false);

			// ensure we know unviewed legal documents if any
			ListUnviewedResult documentsYetToView;
			// When the skip flag is true, the backend listing is replaced by an empty successful
			// list, so the steps below see no unviewed documents.
			if (this._context.Config.SkipLegalChecksAndEnableTelemetry == true)
			{
				// skip the check for legal documents, e.g. for a golden master, and set 
				// all document view mutations to done.
				if(this._context.Telemetry is Telemetry.TelemetryService telemetryService)
				{
					// Runs only when the context's Telemetry is the concrete TelemetryService.
					// With any other implementation nothing is marked, but the empty list is still
					// used.
					await telemetryService.SetAllLegalDocumentsViewedDone().ConfigureAwait(false);
				}
				documentsYetToView = new ListUnviewedResult() { Success = true, Documents = new List<Contracts.Service.Legal.Models.Document>() };
			}
			else
			{
				// The context's Legal is cast with as to LegalService so that ListUnviewed can be
				// called with this flow.
				documentsYetToView = await (this._context.Legal as Legal.LegalService).ListUnviewed(fd).ConfigureAwait(false);
			}
			// A listing failure clears the session with the default arguments, unlike Logout,
			// which keeps the auto-login prompt state. A non-empty list is copied into a new List
			// before it is stored in the player cache, so the cache does not share the result's
			// list.
			if (!documentsYetToView.Success)
			{
				// since we can't list unviewed legal documents, we're not
				// able to start a session, so clear the local session state.
				await this._context.ClearLoginSession().ConfigureAwait(false);
			}
			else if(documentsYetToView.Documents.Count > 0)
			{
				// legal documents yet to view were found, so we update
				// the player's local state, e.g. so the lasso button works as expected
				await this._context.StateCache.Player.SetUnviewedDocuments(new List<Contracts.Service.Legal.Models.Document>(documentsYetToView.Documents)).ConfigureAwait(false);
			}

			// check the state of third party
			ThirdPartyResult tpResult = await CheckThirdPartyState().ConfigureAwait(false);

			// Reaching here means neither the restore nor auto login succeeded. The result reports
			// success with IsLoggedIn false and an undefined trust level, whatever the legal
			// listing returned. It carries the unviewed documents, the linked-account state and
			// the prompt state read at the start.
			return new StartupResult()
			{
				Success = true,
				Error = null,
				LegalDocuments = documentsYetToView.Documents,
				TrustLevel = TrustLevel.Undefined,
				IsLoggedIn = false,
				ThirdParty = tpResult,
				AutoLoginPromptState = playerData.ThirdPartyAutoLoginPromptState
			};
		}
		/// <summary>
		/// Check if an account exists, by trying to http get session for the account.
		/// Logs in with the provided credentials, if success.
		/// </summary>
		/// <returns>Insufficient trust error (success) if account exists,
		/// <para>NotAuthorized (fail) if account does not exist</para>
		/// Other error (fail) if error is returned.
		/// </returns>
		internal async Task<ExistsResult> Exists(ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.Exists", LogLevel.L1_Debug, fd);

			// Step one asks for a session with a GET. Success means the credential already maps to
			// a session, so the account exists.
			Contracts.Result fetchResult = await this.TryFetchSession(credential, fd).ConfigureAwait(false);
			if (fetchResult.Success)
			{
				ExistsResult existsResult = fetchResult.CastTo<ExistsResult>();
				existsResult.AccountExists = true;
				return existsResult;
			}

			// Step two sends the same PUT as PerformLoginCall. On success the account exists, but
			// the session opened on the backend is not stored in the context.
			Contracts.Result createSessionResult = await this.TryCreateSession(credential, fd).ConfigureAwait(false);
			if (createSessionResult.Success)
			{
				ExistsResult existsResult = createSessionResult.CastTo<ExistsResult>();
				existsResult.AccountExists = true;
				return existsResult;
			}
			// According to B2BS, if the account does not exist, this error is returned:
			// HTTP 401 Unauthorized statusCode: 3600, message: "The email/password combination was not found."
			// check if error is NotAuthorized, which means account does not exist.
			if (createSessionResult.Error != Errors.BaseCategory.NotAuthorized)
			{
				// Any error other than NotAuthorized is returned as a failure with AccountExists
				// false, so the caller cannot read it as a confirmed absence.
				ExistsResult existsResult = createSessionResult.CastTo<ExistsResult>();
				existsResult.AccountExists = false;
				return existsResult;
			}

			// NotAuthorized is the one error read as an answer: the lookup worked and no account
			// matches the credential.
			return new ExistsResult()
			{
				Success = true,
				AccountExists = false, // we know this is not null, we've returned previously  if a non-NotAuthorized error is set
				Error = null
			};
		}
		#endregion public methods

		#region private methods
		/// <summary>
		/// Sends the credential as the auth header of a PUT to the namespaced sessions path and
		/// turns the response into an InternalLoginResult holding the session fields. It stores
		/// nothing itself; LoginSucceeded does that.
		/// </summary>
		internal async Task<InternalLoginResult> PerformLoginCall(ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.PerformLoginCall", LogLevel.L0_Info, fd);

			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.PUT)
				.SetPath("accounts/sessions")
				.AddNamespaceToPath()
				.SetAuthHeader(credential)
				.Send().ConfigureAwait(false);

			PRILALIOResponseParser<AccountLoginResponse> parser = CreateResponseParser<AccountLoginResponse>(response, fd, validateContents: true);
			AccountLoginResponse loginResponse = parser.GetResponse();
			InternalLoginResult result = parser.GetResultObject<InternalLoginResult>();
			if (!result.Success)
			{
				return result;
			}
			// Successful login at this point
			if (loginResponse.session != null)
			{
				// Trust level is mapped only when both the trust-level object and its name are
				// present; otherwise the result keeps its default TrustLevel.
				if (loginResponse.session.trustLevel != null && loginResponse.session.trustLevel.name != null)
				{
					result.TrustLevel = TrustLevelHelper.GetTrustLevel(loginResponse.session.trustLevel.name);
				}
				// The user ID, namespace, token and refresh token are copied as received, with no
				// check on their values.
				result.UserId = loginResponse.session.userid;
				result.Namespace = loginResponse.session.@namespace;
				result.Token = loginResponse.session.token;
				result.RefreshToken = loginResponse.session.refresh_token;
			}

			// If the response had no session, this is a successful result with no user ID or
			// tokens set. LoginSucceeded would then pass those empty values to SetLoggedIn.
			return result;
		}
		/// <summary>
		/// Create a new Account with a DescRequest and an AccountLoginResponse. If the create succeeds, the
		/// AccountLoginResponse is persisted to hold account details.
		/// </summary>
		internal async Task<Contracts.Result> PerformCreateCall(AccountCreateDescRequest desc, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.PerformCreateCall(EmailAndPassword)", LogLevel.L1_Debug, fd);

			// The POST goes without an auth header because no account exists yet. The backend
			// result is returned on success and failure alike, and no response model is read and
			// no local state is written here.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.POST)
				.SetPath("accounts")
				.SetBody(desc)
				.SetContentType(ContentType.JSON)
				.Send().ConfigureAwait(false);

			Contracts.Result result = CreateResponseParser(response, fd, validateContents: true).GetResultObject();
			if (!result.Success)
			{
				return result;
			}
			// Create success here, account ns is accessible even for an unverified account
			return result;
		}
		/// <summary>
		/// Try to create a session. Should return a 401 if fails.
		/// </summary>
		private async Task<Contracts.Result> TryCreateSession(ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.TryCreateSession", LogLevel.L1_Debug, fd);

			// Builds the same PUT as PerformLoginCall but keeps only the generic result. A
			// successful call therefore opens a backend session that is neither read nor stored.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.PUT)
				.SetPath("accounts/sessions")
				.AddNamespaceToPath()
				.SetAuthHeader(credential)
				.Send().ConfigureAwait(false);

			PRILALIOResponseParser<AccountLoginResponse> parser = CreateResponseParser<AccountLoginResponse>(response, fd, validateContents: true);
			return parser.GetResultObject<Contracts.Result>();
		}
		/// <summary>
		/// Try to get account session. Should return a 401 if fails.
		/// </summary>
		private async Task<Contracts.Result> TryFetchSession(ICredential credential, FlowData flowData = null)
		{
			FlowData fd = new FlowData(flowData);
			Log("Account.TryFetchSession", LogLevel.L1_Debug, fd);

			// A GET on the namespaced sessions path, authenticated with the credential; only the
			// generic result is kept.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetRestMethod(RESTMethod.GET)
				.SetPath("accounts/sessions")
				.AddNamespaceToPath()
				.SetAuthHeader(credential)
				.Send().ConfigureAwait(false);

			PRILALIOResponseParser<AccountLoginResponse> parser = CreateResponseParser<AccountLoginResponse>(response, fd, validateContents: true);
			return parser.GetResultObject<Contracts.Result>();
		}
		/// <summary>
		/// Related to startup.
		/// Restore session from local disk, if there is a valid session
		/// </summary>
		private async Task<LoginResult> DoDiskSessionStartup(FlowData flowData = null)
		{
			// Session data is read again from the cache rather than passed in from Startup.
			ISessionData sessionData = await this._context.StateCache.GetSessionData().ConfigureAwait(false);
			// Session Token preferred
			if (!string.IsNullOrEmpty(sessionData.SessionToken))
			{
				// The session token is tried first, and if it is rejected the refresh token is
				// tried next. For example, an expired session token with a valid refresh token
				// succeeds on the second call.
				LoginResult loginResult = await PerformDiskSessionLogin(new SessionToken(sessionData.SessionToken), flowData).ConfigureAwait(false);
				if (loginResult != null && loginResult.Success)
				{
					return loginResult;
				}
			}
			// Refresh Token fallback
			if (!string.IsNullOrEmpty(sessionData.RefreshToken))
			{
				LoginResult loginResult = await PerformDiskSessionLogin(new RefreshToken(sessionData.RefreshToken), flowData).ConfigureAwait(false);
				if (loginResult != null && loginResult.Success)
				{
					return loginResult;
				}
			}
			// Null means no stored token produced a login, including the case where both tokens
			// are empty.
			return null;
		}
		/// <summary>
		/// Perform disk session startup.
		/// </summary>
		private async Task<LoginResult> PerformDiskSessionLogin(ICredential credential, FlowData flowData = null)
		{
			// Any failure becomes null, dropping the error detail, so Startup simply moves on to
			// third-party auto login.
			InternalLoginResult internalLoginResult = await PerformLoginCall(credential, flowData).ConfigureAwait(false);
			if (internalLoginResult.Success)
			{
				return await this.LoginSucceeded(internalLoginResult, flowData).ConfigureAwait(false);
			}
			return null;
		}
		/// <summary>
		/// Related to startup.
		/// Login using platform-specific 3rd party credentials, if there is a valid 3rd party auto login
		/// </summary>
		private async Task<LoginResult> DoThirdPartyStartup(FlowData flowData = null)
		{
			// The credential comes from the factory's enabled third-party provider and goes
			// through the same login call as any other credential.
			ICredential tpAccount = this._context.CredentialFactory.GetEnabledThirdPartyCredential();
			InternalLoginResult internalLoginResult = await PerformLoginCall(tpAccount, flowData).ConfigureAwait(false);
			if (internalLoginResult.Success)
			{
				return await this.LoginSucceeded(internalLoginResult, flowData: flowData).ConfigureAwait(false);
			}
			// Failure is reported as null, as with a disk session.
			return null;
		}
		/// <summary>
		/// Called when a login succeeds; update state cache and set player status to logged in
		/// </summary>
		private async Task<LoginResult> LoginSucceeded(InternalLoginResult loginResult, FlowData flowData = null)
		{
			// check if User ID is different from cached value, and perform
			// a cleanup of the synced state, for privacy and sandbox compliance.
			string cachedUserId = (await this._context.StateCache.GetPlayerData().ConfigureAwait(false)).UserId;
			// Synced state is cleaned only when a previous user ID is cached and differs. For
			// example, cached "A" with a new login "B" cleans up, while an empty cache or the same
			// ID keeps the state.
			if(!string.IsNullOrEmpty(cachedUserId)
				&& cachedUserId != loginResult.UserId)
			{
				await this._context.CleanUpSyncedState().ConfigureAwait(false);
			}
			// Before we can check unviewed 3p credentials we must set ourselves as logged in
			await this._context.SetLoggedIn(
				loginResult.UserId,
				loginResult.Token,
				loginResult.RefreshToken,
				loginResult.TrustLevel,
				loginResult.Namespace,
				flowData).ConfigureAwait(false);
			// Check age
			AgeCheck ageCheck = new AgeCheck(this._context);
			// The age check runs after SetLoggedIn. Its return value is not read, so an under-age
			// answer does not fail the login.
			await ageCheck.IsUserUnderAgeAsync(flowData).ConfigureAwait(false);
			// ensure we know unviewed legal documents if any
			ListUnviewedResult documentsYetToView;
			// Same skip rule as in Startup. A true flag marks all documents viewed through
			// TelemetryService, if that is the telemetry in use, and substitutes an empty
			// successful list.
			if (this._context.Config.SkipLegalChecksAndEnableTelemetry == true)
			{
				// skip the check for legal documents, e.g. for a golden master test,
				// and set all documents view state to done.
				if (this._context.Telemetry is Telemetry.TelemetryService telemetryService)
				{
					await telemetryService.SetAllLegalDocumentsViewedDone().ConfigureAwait(false);
				}
				documentsYetToView = new ListUnviewedResult() { Success = true, Documents = new List<Contracts.Service.Legal.Models.Document>() };
			}
			else
			{
				documentsYetToView = await (this._context.Legal as Legal.LegalService).ListUnviewed(flowData).ConfigureAwait(false);
			}

			// Clearing uses the default arguments, and the legal error becomes the LoginResult. So
			// a credential the backend accepted still yields a failed login, with no session held.
			if (!documentsYetToView.Success)
			{
				// since we can't check the state of legal documents, we're not logged in in any valid way,
				// so clear the local session.
				await this._context.ClearLoginSession().ConfigureAwait(false);
				return documentsYetToView.CastTo<LoginResult>();
			}

			// A non-empty list is copied into a new List before being stored in the player cache.
			// An empty list leaves the cached unviewed documents as they were.
			if(documentsYetToView.Documents.Count > 0)
			{
				// legal documents yet to view were found, so we update
				// the player's local state, e.g. so the lasso button works as expected
				await this._context.StateCache.Player.SetUnviewedDocuments(new List<Contracts.Service.Legal.Models.Document>(documentsYetToView.Documents)).ConfigureAwait(false);
			}

			ThirdPartyResult tpResult = await CheckThirdPartyState(flowData).ConfigureAwait(false);
			// The returned LoginResult carries the user ID, session token and trust level. The
			// refresh token and namespace reach the context only through SetLoggedIn.
			return new LoginResult()
			{
				Success = true,
				LegalDocuments = documentsYetToView.Documents,
				UserId = loginResult.UserId,
				SessionToken = loginResult.Token,
				TrustLevel = loginResult.TrustLevel,
				ThirdParty = tpResult				
			};
		}
		/// <summary>
		/// Builds a ThirdPartyResult from account-link queries, one per provider enabled in config,
		/// each made with that provider's credential type.
		/// </summary>
		private async Task<ThirdPartyResult> CheckThirdPartyState(FlowData flowData = null)
		{
			ThirdPartyResult thirdparty = new ThirdPartyResult();
			// Check the connected accounts
			if (this._context.Config.ThirdParty.Xbox.Enabled == true)
			{
				// Only the first link whose provider matches the queried one is kept. A failed
				// query or an empty list adds nothing, and the query's error is not passed to the
				// caller.
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks(new XboxLiveCredential(), flowData).ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					var xboxLink = links.AccountLinks.FirstOrDefault<Contracts.Service.ThirdParty.Models.AccountLink>(a => a.Provider == Contracts.Service.ThirdParty.Enums.Provider.XboxLive);
					if (xboxLink != null)
					{
						thirdparty.ParadoxAccountLinks.Add(xboxLink);
					}
				}
			}
			// Each further provider block repeats the same query, filter and add steps with its
			// own credential and provider value.
			if (this._context.Config.ThirdParty.Psn.Enabled == true)
			{
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks(new PsnCredential(), flowData).ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					var psnLink = links.AccountLinks.FirstOrDefault<Contracts.Service.ThirdParty.Models.AccountLink>(a => a.Provider == Contracts.Service.ThirdParty.Enums.Provider.PSN);
					if (psnLink != null)
					{
						thirdparty.ParadoxAccountLinks.Add(psnLink);
					}
				}
			}
			if (this._context.Config.ThirdParty.Nintendo.Enabled == true)
			{
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks(new NintendoAccountCredential(), flowData).ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					var nintendoLink = links.AccountLinks.FirstOrDefault<Contracts.Service.ThirdParty.Models.AccountLink>(a => a.Provider == Contracts.Service.ThirdParty.Enums.Provider.NintendoAccount);
					if (nintendoLink != null)
					{
						thirdparty.ParadoxAccountLinks.Add(nintendoLink);
					}
				}
			}
			if (this._context.Config.ThirdParty.Google.Enabled == true)
			{
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks(new GoogleCredential(), flowData).ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					var googleLink = links.AccountLinks.FirstOrDefault<Contracts.Service.ThirdParty.Models.AccountLink>(a => a.Provider == Contracts.Service.ThirdParty.Enums.Provider.Google);
					if (googleLink != null)
					{
						thirdparty.ParadoxAccountLinks.Add(googleLink);
					}
				}
			}
			if (this._context.Config.ThirdParty.Stadia.Enabled == true)
			{
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks(new StadiaCredential(), flowData).ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					var stadiaLink = links.AccountLinks.FirstOrDefault<Contracts.Service.ThirdParty.Models.AccountLink>(a => a.Provider == Contracts.Service.ThirdParty.Enums.Provider.Stadia);
					if (stadiaLink != null)
					{
						thirdparty.ParadoxAccountLinks.Add(stadiaLink);
					}
				}
			}

			// Check the 3rd party providers Apple and Steam if sdk is not running on platform, this is due to potential
			// popup windows is not appropriate, as we only care about the state, not actually logging in.
			if(this._context.Platform != Platform.iPhoneOS_Handheld
				&& this._context.Platform != Platform.iPhoneOS_Tablet)
			{
				// Unless running on an iPhoneOS handheld or tablet, a query with no credential is
				// made. When it returns links, its whole list replaces ThirdPartyAccountLinks;
				// otherwise that property keeps its initial value.
				GetAccountLinksResult links = await (this._context.ThirdParty as ThirdParty.ThirdPartyService).GetAccountLinks().ConfigureAwait(false);
				if (links.Success && links.AccountLinks.Count > 0)
				{
					thirdparty.ThirdPartyAccountLinks = links.AccountLinks;
				}
			}
	
			// The queries above run one after another, so startup and login wait for each enabled
			// provider in turn.
			return thirdparty;
		}
		/// <summary>
		/// Get template to use for the reset password reset,
		/// Sandbox is used by default if no mapping is found from the configured environment to a template name
		/// </summary>
		private string GetResetPasswordTemplate()
		{
			// Maps the configured environment to a template name. For example, Staging gives
			// "customer-portal-staging", and any value outside the four named cases gives the
			// sandbox template, the same as Sandbox.
			switch(this._context.Config.Environment)
			{
				case BackendEnvironment.Test:
					return "customer-portal-test";
				case BackendEnvironment.Staging:
					return "customer-portal-staging";
				case BackendEnvironment.Sandbox:
					return "customer-portal-sandbox";
				case BackendEnvironment.Live:
					return "customer-portal-prod";
				default:
					return "customer-portal-sandbox";
			}
		}
		#endregion private methods
	}
}
