/*
 * Declares the payload and result shapes used by the internal account code, and gathers the user's
 * linked third-party accounts. The request classes use public fields for the data sent on account
 * creation and password reset. The response classes use properties for account details and login
 * sessions, and _Login carries session values back as a result. CheckThirdPartyState runs one
 * awaited account-link lookup for each enabled provider, one after another, then a general lookup
 * whose list is stored apart from the per-provider links.
 */
using System;
using System.Threading.Tasks;

namespace PRILALIO
{
    public static partial class SDK
    {
        partial class InternalAccount : InternalService
        {
#pragma warning disable 414,169
            /// <summary>
            /// Result subtype holding a login session in typed form: the session response keeps the
            /// timestamp as a string and the trust level as an object with a name, while here they
            /// are DateTime? and TrustLevel.Level.
            /// </summary>
            class _Login : Result
            {
                public string UserId { get; set; }
                public TrustLevel.Level TrustLevel { get; set; }
                public string Namespace { get; set; }
                public string Token { get; set; }
                public DateTime? Timestamp { get; set; }
                public string RefreshToken { get; set; }
            }

            static class _Request
            {
                /// <summary>
                /// Account-creation body: credentials and attribution strings sit at the top level,
                /// and personal details and sign-up options are grouped in the nested _Details and
                /// _Options objects.
                /// </summary>
                public class _AccountCreateDesc
                {
                    public class _Details
                    {
                        public string language;
                        public string country;
                        public string dateOfBirth;
                        public string firstName;
                        public string lastName;
                        public string addressLine1;
                        public string addressLine2;
                        public string city;
                        public string state;
                        public string zipCode;
                    }

                    public class _Options
                    {
                        public string emailTemplate;
                        public string landingUrl;
                        public string refererAccount;
                        /// <summary>
                        /// A plain bool, so when a caller does not set it the value is false rather
                        /// than absent.
                        /// </summary>
                        public bool marketingPermission;
                    }

                    public string email;
                    public string password;
                    public string source;
                    public string referer;
                    public string sourceService;
                    public string campaign;
                    public string medium;
                    public string channel;
                    public _Details details;
                    public _Options options;
                }

                /// <summary>
                /// Password-reset body: the email to reset and the template to use for it.
                /// </summary>
                public class _PasswordReset
                {
                    public string email;
                    public string emailTemplate;
                }
            }

            static class _Response
            {
                /// <summary>
                /// Splits the account-details reply into account-level facts and personal details;
                /// every value, including isEmailVerified and creationDate, is typed as string.
                /// </summary>
                public class _GetDetails : _defaultHTTPBody
                {
                    public class _Account
                    {
                        public string email { get; set; }
                        public string isEmailVerified { get; set; }
                        public string creationDate { get; set; }
                        public string referer { get; set; }
                        public string source { get; set; }
                    }

                    public class _AccountDetails
                    {
                        public string firstName { get; set; }
                        public string lastName { get; set; }
                        public string addressLine1 { get; set; }
                        public string addressLine2 { get; set; }
                        public string city { get; set; }
                        public string state { get; set; }
                        public string zipCode { get; set; }
                        public string country { get; set; }
                        public string language { get; set; }
                        public string dateOfBirth { get; set; }
                    }

                    public _Account account { get; set; }
                    public _AccountDetails accountDetails { get; set; }
                }

                public class _AccountLogin : _defaultHTTPBody
                {
                    public class _TrustLevel
                    {
                        public string name { get; set; }
                    }

                    public class _Session
                    {
                        public string userid { get; set; }
                        /// <summary>
                        /// The @ prefix lets the property use the C# keyword namespace as its name.
                        /// </summary>
                        public string @namespace { get; set; }
                        public string token { get; set; }
                        public string timestamp { get; set; }
                        public _TrustLevel trustLevel { get; set; }
                        public string refresh_token { get; set; }
                    }

                    public _Session session { get; set; }
                }
            }
#pragma warning restore 414,169

            /// <summary>
            /// Builds a ThirdParty result from the configured providers; the optional flowData is
            /// handed to each provider lookup.
            /// </summary>
            private async Task<Account.Result.ThirdParty> CheckThirdPartyState(FlowData flowData = null)
            {
                var thirdparty = new Account.Result.ThirdParty();
                // Only an explicit true enables a provider, and each enabled provider costs one
                // awaited lookup before the next check starts.
                if (InternalContext.Config.ThirdParty.Xbox.Enabled == true)
                {
                    var state = await InternalContext.InternalThirdParty.GetAccountLinks(new Credential.ThirdParty.XboxLive(), flowData);
                    // A failed lookup or an empty list is skipped without error, and only the
                    // first link is kept. Example: two links from this provider and one from the
                    // Google check add two entries, one from each.
                    if (state.Success && state.AccountLinks.Count > 0)
                    {
                        thirdparty.ParadoxAccountLinks.Add(state.AccountLinks[0]);
                    }
                }

                if (InternalContext.Config.ThirdParty.Psn.Enabled == true)
                {
                    var state = await InternalContext.InternalThirdParty.GetAccountLinks(new Credential.ThirdParty.PSN(), flowData);
                    if (state.Success && state.AccountLinks.Count > 0)
                    {
                        thirdparty.ParadoxAccountLinks.Add(state.AccountLinks[0]);
                    }
                }

                if (InternalContext.Config.ThirdParty.Nintendo.Enabled == true)
                {
                    var state = await InternalContext.InternalThirdParty.GetAccountLinks(new Credential.ThirdParty.NintendoAccount(), flowData);
                    if (state.Success && state.AccountLinks.Count > 0)
                    {
                        thirdparty.ParadoxAccountLinks.Add(state.AccountLinks[0]);
                    }
                }

                if (InternalContext.Config.ThirdParty.Google.Enabled == true)
                {
                    var state = await InternalContext.InternalThirdParty.GetAccountLinks(new Credential.ThirdParty.Google(), flowData);
                    if (state.Success && state.AccountLinks.Count > 0)
                    {
                        thirdparty.ParadoxAccountLinks.Add(state.AccountLinks[0]);
                    }
                }

                // Skipped on the two iPhoneOS platform values; elsewhere a lookup with a null
                // credential and null flow data is made for all links.
                if (!(InternalContext.Platform == Platform.iPhoneOS_Handheld || InternalContext.Platform == Platform.iPhoneOS_Tablet))
                {
                    var state = await InternalContext.InternalThirdParty.GetAccountLinks(null, null);
                    if (state.Success && state.AccountLinks.Count > 0)
                    {
                        // The whole list replaces ThirdPartyAccountLinks, and only when the lookup
                        // succeeds with at least one link.
                        thirdparty.ThirdPartyAccountLinks = state.AccountLinks;
                    }
                }

                // Provider failures never reach the caller, so the result may hold no links at
                // all.
                return thirdparty;
            }
        }
    }
}
