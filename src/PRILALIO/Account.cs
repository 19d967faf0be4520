/*
 * Handles player account operations for the SDK: creating an account, logging in and out, checking
 * whether an account exists, reading and updating account details, requesting a password reset and
 * restoring a session at startup. The public Account class forwards each call to a private
 * InternalAccount. InternalAccount builds HTTP requests against the accounts, accountdetails and
 * accounts/sessions paths and turns the parsed responses into result objects. Login, account
 * creation and both startup sign-in paths end a successful sign-in in LoginSucceeded, which stores
 * the session in the shared internal context, loads unviewed legal documents and may enable
 * telemetry. That internal context is the shared state: InternalAccount registers itself on it,
 * and login, logout and startup read or clear its session and cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {

        /// <summary>
        /// Public entry point for account calls. Its only state is the InternalAccount it builds,
        /// and none of its methods pass FlowData, so every internal call starts from a null flow.
        /// </summary>
        public class Account : Service
        {
            /// <summary>
            /// The context is passed on untyped to InternalAccount, whose constructor registers
            /// itself on the internal context when there is one.
            /// </summary>
            internal Account(object context) : base()
            {
                InternalAccount = new InternalAccount(context);
            }

            /// <summary>
            /// Receives every call made on this class and is set once, in the constructor.
            /// </summary>
            private InternalAccount InternalAccount;

            /// <summary>
            /// Convenience overload for the required fields only. A call with exactly four
            /// arguments binds here rather than to the longer overload, because C# prefers the
            /// candidate that needs no default-filled parameters. It passes null for every optional
            /// string and false for marketing permission, which match the longer overload's own
            /// defaults.
            /// </summary>
            public async Task<Result.Create> Create(
                Credential.EmailAndPassword emailAndPassword,
                ISO.Language language,
                ISO.Country country,
                DateTime dateOfBirth
            )
            {
                return await Create(
                    emailAndPassword,
                    language,
                    country,
                    dateOfBirth,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    false
                );
            }

            /// <summary>
            /// Full creation call. On success the result also carries the login made with the same
            /// email and password; see InternalAccount.Create for how the two are combined.
            /// </summary>
            public async Task<Result.Create> Create(
                Credential.EmailAndPassword emailAndPassword,
                ISO.Language language,
                ISO.Country country,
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
                return await
                (InternalAccount as InternalAccount).Create(
                    emailAndPassword,
                    language,
                    country,
                    dateOfBirth,
                    source,
                    referer,
                    sourceService,
                    campaign,
                    medium,
                    channel,
                    firstName,
                    lastName,
                    addressLine1,
                    addressLine2,
                    city,
                    state,
                    zipCode,
                    emailTemplate,
                    landingUrl,
                    refererAccount,
                    marketingPermission
                );
            }

            /// <summary>
            /// A parameter left null stays null in the request body, so the call sends only the
            /// details the caller gives. With no active session a not-logged-in result comes back
            /// and no request is sent.
            /// </summary>
            public async Task<SDK.Result> UpdateDetails(
                ISO.Language? language = null,
                ISO.Country? country = null,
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
                return await (InternalAccount as InternalAccount).UpdateDetails(
                    language,
                    country,
                    dateOfBirth,
                    firstName,
                    lastName,
                    addressLine1,
                    addressLine2,
                    city,
                    state,
                    zipCode
                );
            }

            /// <summary>
            /// With no active session this returns a not-logged-in result without making a request.
            /// </summary>
            public async Task<Result.GetDetails> GetDetails()
            {
                return await (InternalAccount as InternalAccount).GetDetails();
            }

            /// <summary>
            /// Tests the credential against the session endpoint. InternalAccount.Exists reads a
            /// NotAuthorized rejection as a successful answer of "no account".
            /// </summary>
            public async Task<Result.Exists> Exists(
                Credential credential
            )
            {
                return await (InternalAccount as InternalAccount).Exists(
                    credential
                );
            }

            /// <summary>
            /// A successful login stores the session in the shared context and loads unviewed legal
            /// documents before it returns.
            /// </summary>
            public async Task<Result.Login> Login(
                Credential credential
            )
            {
                return await (InternalAccount as InternalAccount).Login(
                    credential
                );
            }

            /// <summary>
            /// The local session is cleared even when no session is active or the server call
            /// fails.
            /// </summary>
            public async Task<SDK.Result> Logout()
            {
                return await (InternalAccount as InternalAccount).Logout();
            }

            /// <summary>
            /// Needs no login, and the request carries no auth header.
            /// </summary>
            public async Task<SDK.Result> ResetPassword(
                string email,
                string template = null
            )
            {
                return await (InternalAccount as InternalAccount).ResetPassword(
                    email,
                    template
                );
            }

            /// <summary>
            /// Restores a saved session or a third-party sign-in. When neither works, the result
            /// reports IsLoggedIn false together with the pending legal documents.
            /// </summary>
            public async Task<Result.Startup> Startup()
            {
                return await (InternalAccount as InternalAccount).Startup();
            }

            // Public response objects
        }

        #region InternalAccount
        /// <summary>
        ///     Handles requests for player accounts.
        /// </summary>
        private partial class InternalAccount : InternalService
        {
            /// <summary>
            /// The base class receives the service name "Account". A service built without a
            /// context is not registered anywhere, because of the null check below.
            /// </summary>
            public InternalAccount(object internalContext) : base(
                "Account",
                internalContext
            )
            {
                if (InternalContext != null)
                {
                    // After this line, code that holds the internal context can reach this
                    // instance through InternalContext.InternalAccount.
                    InternalContext.InternalAccount = this;
                }
            }

            /// <summary>
            /// Creates the account, then logs in at once with the same credential. The extra
            /// flowData parameter, which the public class never supplies, is passed to every
            /// request and log call made on this path.
            /// </summary>
            public async Task<SDK.Account.Result.Create> Create(
                SDK.Credential.EmailAndPassword emailAndPassword,
                ISO.Language language,
                ISO.Country country,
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
                bool marketingPermission = false,
                FlowData flowData = null
            )
            {
                // The FlowData built here is passed to both the create request and the login that
                // follows it.
                FlowData fd = new FlowData(flowData);

                Log("Account.Create(EmailAndPassword)", LogLevel.L1_Debug, fd);
                SDK.Result result = await PerformCreateCall(
                    emailAndPassword,
                    language,
                    country,
                    dateOfBirth,
                    source,
                    referer,
                    sourceService,
                    campaign,
                    medium,
                    channel,
                    firstName,
                    lastName,
                    addressLine1,
                    addressLine2,
                    city,
                    state,
                    zipCode,
                    emailTemplate,
                    landingUrl,
                    refererAccount,
                    marketingPermission,
                    fd
                );

                // A login is attempted only after a successful create. A non-null login result is
                // wrapped whether it succeeded or not, so an account that is created but whose
                // login then fails returns a Create result carrying the login failure.
                if (result.Success)
                {
                    SDK.Account.Result.Login loginResult = await Login(emailAndPassword, fd);
                    if (loginResult != null)
                    {
                        return new SDK.Account.Result.Create(loginResult);
                    }
                }
                // Reached when creation failed or Login returned null; the result of the create
                // request is converted to the Create result type.
                return SDK.CastResult<SDK.Account.Result.Create>(result);
            }

            /// <summary>
            /// Sends the registration request to the "accounts" path as a JSON POST with no auth
            /// header, since the new account has no session yet.
            /// </summary>
            private async Task<SDK.Result> PerformCreateCall(
                SDK.Credential.EmailAndPassword emailAndPassword,
                ISO.Language language,
                ISO.Country country,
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
                bool marketingPermission = false,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.PerformCreateCall(EmailAndPassword)", LogLevel.L1_Debug, fd);
                // Email and password go at the top level and personal data under details.
                // dateOfBirth is formatted as year-month-day with the SDK's Culture, so 5 March
                // 1990 becomes "1990-03-05". Language and country are sent as the text their
                // ToString gives.
                _Request._AccountCreateDesc request = new _Request._AccountCreateDesc
                {
                    email = emailAndPassword.Email,
                    password = emailAndPassword.Password,
                    source = source,
                    referer = referer,
                    sourceService = sourceService,
                    campaign = campaign,
                    medium = medium,
                    channel = channel,
                    details = new _Request._AccountCreateDesc._Details
                    {
                        language = language.ToString(),
                        country = country.ToString(),
                        dateOfBirth = dateOfBirth.ToString("yyyy-MM-dd", Culture),
                        firstName = firstName,
                        lastName = lastName,
                        addressLine1 = addressLine1,
                        addressLine2 = addressLine2,
                        city = city,
                        state = state,
                        zipCode = zipCode
                    },
                    options = new _Request._AccountCreateDesc._Options
                    {
                        emailTemplate = emailTemplate,
                        landingUrl = landingUrl,
                        refererAccount = refererAccount,
                        marketingPermission = marketingPermission
                    }
                };

                Network.HTTP.Response response = await Request(fd)
                    .SetRestMethod(RESTMethod.POST)
                    .SetPath("accounts")
                    .SetBody(request)
                    .SetContentType(ContentType.JSON)
                    .Send();

                SDK.Result result = Parse(
                    response,
                    fd,
                    true
                ).GetResultObject();

                // A failure is returned at once, so telemetry is recorded only for accounts that
                // were actually created.
                if (!result.Success)
                {
                    return result;
                }

                // Record Telemetry for Account Creation
                if (InternalContext.Config.StandardTelemetryEnabled == true)
                {
                    // Telemetry is sent only when StandardTelemetryEnabled is true. Its task is
                    // handed to Forget instead of being awaited, so the create result does not
                    // wait for it.
                    Forget(Context.Telemetry.AccountCreate());
                }

                // Result is successful, return it normally.
                return result;
            }

            /// <summary>
            ///     Updates a user account
            /// </summary>
            public async Task<SDK.Result> UpdateDetails(
                ISO.Language? language = null,
                ISO.Country? country = null,
                DateTime? dateOfBirth = null,
                string firstName = null,
                string lastName = null,
                string addressLine1 = null,
                string addressLine2 = null,
                string city = null,
                string state = null,
                string zipCode = null,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.UpdateDetails", LogLevel.L1_Debug, fd);

                // This check comes after the log entry, so a call rejected for lack of a session
                // is still logged.
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn("update account details");
                }

                // Reuses the details type from account creation. Each nullable value becomes null
                // when absent, and dateOfBirth uses the same year-month-day format as creation.
                _Request._AccountCreateDesc._Details request = new _Request._AccountCreateDesc._Details
                {
                    language = language.HasValue ? language.Value.ToString() : null,
                    country = country.HasValue ? country.Value.ToString() : null,
                    dateOfBirth = dateOfBirth.HasValue ? dateOfBirth.Value.ToString("yyyy-MM-dd", Culture) : null,  // YYYY-MM-DD
                    firstName = firstName,
                    lastName = lastName,
                    addressLine1 = addressLine1,
                    addressLine2 = addressLine2,
                    city = city,
                    state = state,
                    zipCode = zipCode
                };

                // PUT to accountdetails, authorised with the current session's auth header.
                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.PUT).
                    SetPath("accountdetails").
                    SetAuthHeader().
                    SetBody(request).
                    SetContentType(ContentType.JSON).
                    Send();

                return Parse(
                    response,
                    fd,
                    true
                ).GetResultObject();
            }

            public async Task<SDK.Account.Result.GetDetails> GetDetails(
                FlowData flowData = null
            )
            {
                // Unlike the other methods, the login check comes before FlowData is made and
                // before logging, so a rejected call writes no log entry.
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<SDK.Account.Result.GetDetails>("Get account details");
                }

                FlowData fd = new FlowData(flowData);

                Log("Account.GetDetails", LogLevel.L1_Debug, fd);

                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.GET).
                    SetPath("accountdetails").
                    SetAuthHeader().
                    Send();

                // One parser supplies both the typed response body and the base result (success
                // and error); the lines below copy the body's fields onto that result.
                _PRILALIOResponseParser<_Response._GetDetails> parser = Parse<_Response._GetDetails>(
                    response,
                    fd,
                    true
                );
                _Response._GetDetails responseObject = parser.ParseResponse();
                SDK.Account.Result.GetDetails result = parser.GetResultObject<SDK.Account.Result.GetDetails>();

                // Normalises a JSON text value: null, empty, whitespace-only and the literal text
                // "null" all become null, and anything else passes through unchanged. For example,
                // "  " and "null" give null, while "Oslo" stays "Oslo". The comparison is
                // case-sensitive, so "NULL" is kept as is.
                Func<String, String> FixJsonValue = (input) =>
                {
                    if (string.IsNullOrWhiteSpace(input) == true || string.IsNullOrEmpty(input) == true || input == @"null")
                    {
                        return null;
                    }

                    return input;
                };

                // Email, verification flag, creation date, referer and source come from the
                // account object; all other fields come from accountDetails. Values are normalised
                // first, so an absent flag or date reaches ParseBool or ParseDateTime as null.
                result.Email = FixJsonValue(responseObject.account.email);
                result.IsEmailVerified = ParseBool(FixJsonValue(responseObject.account.isEmailVerified));
                result.CreationDate = ParseDateTime(FixJsonValue(responseObject.account.creationDate), "creation date", nameof(GetDetails), fd);
                result.Referer = FixJsonValue(responseObject.account.referer);
                result.Source = FixJsonValue(responseObject.account.source);
                // Language and country are turned back into ISO values from their text form.
                result.Language = ISO.GetLanguage(FixJsonValue(responseObject.accountDetails.language));
                result.Country = ISO.GetCountry(FixJsonValue(responseObject.accountDetails.country));
                result.FirstName = FixJsonValue(responseObject.accountDetails.firstName);
                result.LastName = FixJsonValue(responseObject.accountDetails.lastName);
                result.AddressLine1 = FixJsonValue(responseObject.accountDetails.addressLine1);
                result.AddressLine2 = FixJsonValue(responseObject.accountDetails.addressLine2);
                result.City = FixJsonValue(responseObject.accountDetails.city);
                result.State = FixJsonValue(responseObject.accountDetails.state);
                result.ZipCode = FixJsonValue(responseObject.accountDetails.zipCode);
                result.DateOfBirth = ParseDateTime(FixJsonValue(responseObject.accountDetails.dateOfBirth), "date of birth", nameof(GetDetails), fd);

                return result;
            }

            /// <summary>
            /// Check whether an account exists for the given credential.
            /// </summary>
            public async Task<SDK.Account.Result.Exists> Exists(
                SDK.Credential credential,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.Exists", LogLevel.L1_Debug, fd);
                // First tries a GET on the session path with the credential; if that succeeds, the
                // credential was accepted and the account exists.
                Result result = await TryFetchSession(credential, fd);
                if (result.Success)
                {
                    SDK.Account.Result.Exists exists = CastResult<SDK.Account.Result.Exists>(result);
                    exists.AccountExists = true;
                    return exists;
                }
                // If the fetch fails for any reason, a PUT that opens a session is tried, and its
                // success also means the account exists. Neither call stores a session in the
                // context.
                result = await TryCreateSession(credential, fd);
                if (result.Success)
                {
                    SDK.Account.Result.Exists exists = CastResult<SDK.Account.Result.Exists>(result);
                    exists.AccountExists = true;
                    return exists;
                }
                // Only the PUT's error is checked here. Any failure other than NotAuthorized, such
                // as a network fault, is passed on as a failed result with AccountExists false and
                // the error kept.
                if (result.Error != Error.BaseCategory.NotAuthorized)
                {
                    SDK.Account.Result.Exists exists = CastResult<SDK.Account.Result.Exists>(result);
                    exists.AccountExists = false;
                    return exists;
                }

                // A NotAuthorized rejection is read as "no account": the call itself counts as
                // successful, with AccountExists false and no error.
                return new SDK.Account.Result.Exists
                {
                    Success = true,
                    AccountExists = false,
                    Error = null
                };
            }

            /// <summary>
            /// Same PUT as PerformLoginCall, but only the base result is kept; no session fields
            /// are read and nothing is stored.
            /// </summary>
            private async Task<Result> TryCreateSession(
                SDK.Credential credential,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.TryCreateSession", LogLevel.L1_Debug, fd);
                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.PUT).
                    SetPath("accounts/sessions").
                    AddNamespaceToPath().
                    SetAuthHeader(credential).
                    Send();

                return Parse<_Response._AccountLogin>(
                    response,
                    fd,
                    true
                ).GetResultObject<Result>();
            }

            /// <summary>
            /// GET counterpart of TryCreateSession on the same namespaced sessions path.
            /// </summary>
            private async Task<Result> TryFetchSession(
                SDK.Credential credential,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.TryFetchSession", LogLevel.L1_Debug, fd);
                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.GET).
                    SetPath("accounts/sessions").
                    AddNamespaceToPath().
                    SetAuthHeader(credential).
                    Send();

                return Parse<_Response._AccountLogin>(
                    response,
                    fd,
                    true
                ).GetResultObject<Result>();
            }

            /// <summary>
            /// Two steps: the session request, then LoginSucceeded, which stores the session and
            /// loads legal documents and runs only if the request succeeded.
            /// </summary>
            public async Task<SDK.Account.Result.Login> Login(
                SDK.Credential credential,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.Login", LogLevel.L1_Debug, fd);
                _Login loginResult = await PerformLoginCall(
                    credential,
                    fd
                );

                if (loginResult.Success == false)
                {
                    return CastResult<SDK.Account.Result.Login>(loginResult);
                }

                return await LoginSucceeded(loginResult, fd);
            }

            /// <summary>
            /// Shared by Login, saved-session startup and third-party startup. Sends the credential
            /// as the auth header on a PUT to the namespaced sessions path and copies the session
            /// fields onto an internal _Login result.
            /// </summary>
            private async Task<_Login> PerformLoginCall(
                Credential credential,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);
                Log("Account.PerformLoginCall", LogLevel.L0_Info, fd);

                Network.HTTP.Response response = await Request(fd).
                        SetRestMethod(RESTMethod.PUT).
                        SetPath("accounts/sessions").
                        AddNamespaceToPath().
                        SetAuthHeader(credential).
                        Send();

                _PRILALIOResponseParser<_Response._AccountLogin> parser = Parse<_Response._AccountLogin>(
                    response,
                    fd,
                    true
                );
                _Response._AccountLogin responseObject = parser.ParseResponse();
                _Login result = parser.GetResultObject<_Login>();

                // On failure the body is not read, and the result carries only success and error.
                if (result.Success == false)
                {
                    return result;
                }

                // If the body has no session object, the result stays successful but its session
                // fields are left unset. The trust level is set only when both the trust level and
                // its name are present; otherwise it keeps its default.
                if (responseObject.session != null)
                {
                    if (responseObject.session.trustLevel != null && responseObject.session.trustLevel.name != null)
                    {
                        result.TrustLevel = TrustLevel.GetTrustLevel(responseObject.session.trustLevel.name);
                    }
                    result.UserId = responseObject.session.userid;
                    result.Namespace = responseObject.session.@namespace;
                    result.Token = responseObject.session.token;
                    result.RefreshToken = responseObject.session.refresh_token;
                    result.Timestamp = ParseDateTime(responseObject.session.timestamp, "Account.Create", "timestamp", fd);
                }

                return result;
            }

            public async Task<SDK.Result> Logout(
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.Logout", LogLevel.L1_Debug, fd);
                // With no active session the cached login session is still cleared, with the cache
                // saved, and a not-logged-in result is returned without a request.
                if (!InternalContext.LoggedIn)
                {
                    // Clear the client anyway.
                    InternalContext.ClearLoginSession(saveCache: true);
                    return NotLoggedIn("log out from account");
                }

                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.DELETE).
                    SetPath("accounts/sessions").
                    AddNamespaceToPath().
                    SetAuthHeader().
                    Send();

                // The session is cleared after the DELETE is sent and before its response is
                // parsed, so the client is logged out locally whatever the server replied.
                InternalContext.ClearLoginSession(saveCache: true);

                SDK.Result result = Parse(
                    response,
                    fd,
                    true
                ).GetResultObject();

                // A server failure is wrapped as RemoteLogoutFailed, keeping the server's details
                // and raw error; by this point the local session is already gone.
                if (result.Success == false)
                {
                    return new SDK.Result
                    {
                        Success = false,
                        Error = new Error(
                            Error.InternalError.RemoteLogoutFailed,
                            result.Error.Details,
                            result.Error.Raw
                        )
                    };
                }

                return result;
            }

            /// <summary>
            ///     Initiate a password reset. The request will cause an email with a
            ///     password reset link to be sent to the address specified.
            /// </summary>
            /// <param name="email">The email address of the account to reset.</param>
            /// <param name="template">Override the template used for the password
            /// reset email.</param>
            public async Task<SDK.Result> ResetPassword(
                string email,
                string template = null,
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.ResetPassword", LogLevel.L1_Debug, fd);
                // No login check and no auth header are used; the body holds only the email and
                // the optional email template.
                _Request._PasswordReset request = new _Request._PasswordReset
                {
                    email = email,
                    emailTemplate = template
                };

                Network.HTTP.Response response = await Request(fd).
                    SetRestMethod(RESTMethod.POST).
                    SetPath("accounts/password-reset").
                    SetBody(request).
                    SetContentType(ContentType.JSON).
                    Send();

                return Parse(
                    response,
                    fd,
                    true
                ).GetResultObject();
            }

            /// <summary>
            /// Tries a saved session first, then a third-party sign-in. If both give nothing, it
            /// finishes logged out after loading legal documents.
            /// </summary>
            public async Task<SDK.Account.Result.Startup> Startup(
                FlowData flowData = null
            )
            {
                FlowData fd = new FlowData(flowData);

                Log("Account.Startup", LogLevel.L1_Debug, fd);

                // Either cached token is enough to try; DoDiskSessionStartup tries the session
                // token before the refresh token.
                if (!string.IsNullOrEmpty(InternalContext.Cache.Session.SessionToken)
                    || !string.IsNullOrEmpty(InternalContext.Cache.Session.RefreshToken))
                {
                    SDK.Account.Result.Login diskSessionLogin = await DoDiskSessionStartup(fd);

                    // Null means no token worked. Anything else, success or a failure other than
                    // NotAuthorized, becomes the startup result, so a network error here ends
                    // startup without trying a third-party sign-in.
                    if (diskSessionLogin != null)
                    {
                        return new SDK.Account.Result.Startup(
                            diskSessionLogin,
                            InternalContext.Cache.Player.ThirdPartyAutoLoginPromptState
                        );
                    }

                    // Both tokens were missing or rejected as not authorized, so the stale session
                    // is cleared and the cache saved before moving on.
                    InternalContext.ClearLoginSession(saveCache: true);
                }

                // Because && binds tighter than ||, this means: the prompt check is disabled, or
                // auto-login is on and the cached prompt answer is AutoLoginAccepted. For example,
                // check enabled, auto-login on and answer accepted leads to a try; check enabled
                // and auto-login off skips it.
                if (InternalContext.Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt == false ||
                    InternalContext.Config.ThirdParty.AutoLogin == true &&
                    InternalContext.Cache.Player.ThirdPartyAutoLoginPromptState == ThirdParty.AutoLoginPromptState.AutoLoginAccepted)
                {
                    // Null means no platform is enabled or the platform's rejection was not
                    // reported, and startup then continues as logged out.
                    SDK.Account.Result.Login thirdPartyLogin = await DoThirdPartyStartup(fd);
                    if (thirdPartyLogin != null)
                    {
                        return new SDK.Account.Result.Startup(
                            thirdPartyLogin,
                            InternalContext.Cache.Player.ThirdPartyAutoLoginPromptState
                        );
                    }
                }

                SDK.Legal.Result.ListUnviewed documentsResult;
                // When SkipLegalChecksAndEnableTelemetry is set, no request is made and an empty,
                // successful document list is used, which leads straight to the age check below.
                if (InternalContext.Config.SkipLegalChecksAndEnableTelemetry == true)
                {
                    documentsResult = new SDK.Legal.Result.ListUnviewed()
                    {
                        Success = true,
                        Documents = new List<SDK.Legal.Result.Document>()
                    };
                }
                else
                {
                    documentsResult = await InternalContext.
                        InternalLegal.
                        ListUnviewed(fd);
                }

                // If listing documents fails, the session is cleared without saving the cache and
                // startup returns that error.
                if (documentsResult.Success == false)
                {
                    InternalContext.ClearLoginSession(saveCache: false);
                    return CastResult<SDK.Account.Result.Startup>(documentsResult);
                }
                // Same rule as in LoginSucceeded: with no pending documents, telemetry is enabled
                // unless the age check returns AgeNotConfirmed; otherwise a copy of the documents
                // is stored on the cached player.
                if (documentsResult.Documents.Count == 0)
                {
                    AgeCheck ageCheck = new AgeCheck(InternalContext);
                    // The age check and the telemetry call receive the caller's flowData rather
                    // than fd.
                    if (await ageCheck.IsUserUnderAgeAsync(flowData) != AgeCheckAccessResult.AgeNotConfirmed)
                    {
                        InternalContext.InternalTelemetry.Enable(flowData);
                    }
                }
                else
                {
                    InternalContext.Cache.Player.SetUnviewedDocuments(
                        new List<SDK.Legal.Result.Document>(documentsResult.Documents)
                    );
                }

                // Builds the logged-out result: trust level Undefined, IsLoggedIn false, the
                // pending documents and the cached prompt state. CheckThirdPartyState is called
                // here without flowData.
                SDK.Account.Result.ThirdParty thirdPartyResult = await CheckThirdPartyState();
                return new SDK.Account.Result.Startup
                {
                    Success = true,
                    Error = null,
                    LegalDocuments = documentsResult.Documents,
                    TrustLevel = TrustLevel.Level.Undefined,
                    IsLoggedIn = false,
                    ThirdParty = thirdPartyResult,
                    AutoLoginPromptState = InternalContext.Cache.Player.ThirdPartyAutoLoginPromptState
                };
            }

            /// <summary>
            ///     Attempt to start up the account using a saved session.
            /// </summary>
            private async Task<SDK.Account.Result.Login> DoDiskSessionStartup(
                FlowData flowData = null
            )
            {
                // Try to re-use the saved session token first.
                if (!string.IsNullOrEmpty(InternalContext.Cache.Session.SessionToken))
                {
                    // If the session token is rejected as NotAuthorized this gives null and the
                    // refresh token is tried next. Any other outcome, success or failure, is
                    // returned at once.
                    SDK.Account.Result.Login sessionResult = await PerformDiskSessionLogin(
                        new Credential.SessionToken(
                            InternalContext.Cache.Session.SessionToken
                        ),
                        flowData
                    );
                    if (sessionResult != null)
                    {
                        return sessionResult;
                    }
                }

                // If that fails, try to use the refresh token to get a new session token.
                if (!string.IsNullOrEmpty(InternalContext.Cache.Session.RefreshToken))
                {
                    SDK.Account.Result.Login refreshResult = await PerformDiskSessionLogin(
                        new Credential.RefreshToken(
                            InternalContext.Cache.Session.RefreshToken
                        ),
                        flowData
                    );
                    if (refreshResult != null)
                    {
                        return refreshResult;
                    }
                }

                // Null means no token was present or each token present was rejected as
                // NotAuthorized.
                return null;
            }

            /// <summary>
            ///     Perform the HTTP calls set up for startup.
            /// </summary>
            private async Task<SDK.Account.Result.Login> PerformDiskSessionLogin(
                SDK.Credential credential,
                FlowData flowData = null
            )
            {
                // Has three outcomes. Success goes through LoginSucceeded, a failure other than
                // NotAuthorized is returned as a failed Login, and NotAuthorized gives null so the
                // caller moves on to its next option.
                _Login loginResult = await PerformLoginCall(
                    credential,
                    flowData
                );

                if (loginResult.Success == true)
                {
                    return await LoginSucceeded(
                        loginResult,
                        flowData
                    );
                }
                else if (loginResult.Error != Error.BaseCategory.NotAuthorized)
                {
                    return CastResult<SDK.Account.Result.Login>(loginResult);
                }

                return null;
            }

            private async Task<SDK.Account.Result.Login> DoThirdPartyStartup(
                FlowData flowData = null
            )
            {
                // Only the first enabled platform in the fixed order PSN, Xbox, Nintendo, Apple,
                // Google is tried, even when several are enabled; with none enabled the method
                // returns null.
                SDK.Credential.ThirdParty thirdPartyCredential = null;
                if (InternalContext.Config.ThirdParty.Psn.Enabled == true)
                {
                    thirdPartyCredential = new Credential.ThirdParty.PSN();
                }
                else if (InternalContext.Config.ThirdParty.Xbox.Enabled == true)
                {
                    thirdPartyCredential = new Credential.ThirdParty.XboxLive();
                }
                else if (InternalContext.Config.ThirdParty.Nintendo.Enabled == true)
                {
                    thirdPartyCredential = new Credential.ThirdParty.NintendoAccount();
                }
                else if (InternalContext.Config.ThirdParty.Apple.Enabled == true)
                {
                    thirdPartyCredential = new Credential.ThirdParty.AppleSignIn();
                }
                else if (InternalContext.Config.ThirdParty.Google.Enabled == true)
                {
                    thirdPartyCredential = new Credential.ThirdParty.Google();
                }
                else
                {
                    return null;
                }

                _Login loginResult = await PerformLoginCall(
                    thirdPartyCredential,
                    flowData
                );

                // Failures other than NotAuthorized are returned. The Nintendo checks run only for
                // errors that compared equal to NotAuthorized; the listed ones are returned as
                // failures, and any other rejection gives null so startup carries on logged out.
                if (loginResult.Success == false)
                {
                    if (loginResult.Error != Error.BaseCategory.NotAuthorized)
                    {
                        return CastResult<SDK.Account.Result.Login>(loginResult);
                    }
                    else if (loginResult.Error == Error.Nintendo.NetworkServiceAccountUnavailable ||
                        loginResult.Error == Error.Nintendo.NetworkCommunicationError ||
                        loginResult.Error == Error.Nintendo.NetworkConnectionLost ||
                        loginResult.Error == Error.Nintendo.RequestsBlocked)
                    {
                        return CastResult<SDK.Account.Result.Login>(loginResult);
                    }
                    return null;
                }

                return await LoginSucceeded(loginResult, flowData);
            }

            /// <summary>
            /// Stores the logged-in state first, so the legal listing and age check that follow run
            /// with the new session in place. If listing legal documents fails, the login is undone
            /// by clearing the session without saving the cache, and a failed Login result is
            /// returned.
            /// </summary>
            private async Task<SDK.Account.Result.Login> LoginSucceeded(
                _Login loginResult,
                FlowData flowData = null
            )
            {
                // Set login info that's stored on game servers.
                InternalContext.SetLoggedIn(
                    loginResult.UserId,
                    loginResult.Token,
                    loginResult.RefreshToken,
                    loginResult.TrustLevel,
                    loginResult.Namespace,
                    flowData
                );

                // Get a list of documents the player needs to see.
                SDK.Legal.Result.ListUnviewed documentsResult;
                if (InternalContext.Config.SkipLegalChecksAndEnableTelemetry == true)
                {
                    documentsResult = new SDK.Legal.Result.ListUnviewed()
                    {
                        Success = true,
                        Documents = new List<SDK.Legal.Result.Document>()
                    };
                }
                else
                {
                    documentsResult = await InternalContext.
                        InternalLegal.
                        ListUnviewed(flowData);
                }

                if (documentsResult.Success == false)
                {
                    // If something went wrong listing unviewed documents, log out.
                    InternalContext.ClearLoginSession(saveCache: false);
                    return CastResult<SDK.Account.Result.Login>(documentsResult);
                }
                if (documentsResult.Documents.Count == 0)
                {
                    AgeCheck ageCheck = new AgeCheck(InternalContext);
                    if (await ageCheck.IsUserUnderAgeAsync(flowData) != AgeCheckAccessResult.AgeNotConfirmed)
                    {
                        InternalContext.InternalTelemetry.Enable(flowData);
                    }
                }
                else
                {
                    // If there are unviewed documents, the player needs to be
                    // informed immediately.
                    InternalContext.Cache.Player.SetUnviewedDocuments(
                        new List<SDK.Legal.Result.Document>(documentsResult.Documents)
                    );
                }

                // flowData is passed here, unlike in Startup. The returned result carries the user
                // id, token, trust level, documents and third-party state; the refresh token and
                // namespace go only to SetLoggedIn.
                SDK.Account.Result.ThirdParty thirdPartyResult = await CheckThirdPartyState(
                    flowData
                );

                // Should overwrite success, etc.
                return new SDK.Account.Result.Login
                {
                    Success = true,
                    LegalDocuments = documentsResult.Documents,
                    UserId = loginResult.UserId,
                    SessionToken = loginResult.Token,
                    TrustLevel = loginResult.TrustLevel,
                    ThirdParty = thirdPartyResult
                };
            }
        }
        #endregion
    }
}
