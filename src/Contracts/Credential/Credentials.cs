/*
 * The credentials that a player logs in or links an account with: email and password, session and
 * refresh tokens, and the sign-in tokens of the third-party providers.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
        /// <summary>
        /// Implement ICredential to enable new means to login/connect via an external platform
        /// </summary>
        public interface ICredential
        {
        }

        public class AppleSignInCredential : ICredential
        {
            public string Id_Token { get; set; }

            public AppleSignInCredential()
            {
            }
            /// <param name="id_token">Identity token from apple</param>
            public AppleSignInCredential(string id_token)
            {
                this.Id_Token = id_token;
            }
        }
        
        public class GoogleCredential : ICredential
        {
            public string IdToken { get; set; }

            public GoogleCredential()
            {
            }

            public GoogleCredential(string idToken)
            {
                IdToken = idToken;
            }
        }

        public class NintendoAccountCredential : ICredential
        {
            public string Token { get; set; }

            public NintendoAccountCredential()
            {
            }
            /// <param name="token">Token from Nintendo account</param>
            public NintendoAccountCredential(string token)
            {
                Token = token;
            }
        }

        public class PsnCredential : ICredential
        {
            public string AuthCode { get; set; }
            public int IssuerId { get; set; }

            public PsnCredential()
            {
            }
            /// <param name="authCode">Token retrieved from Sony PSN API</param>
            /// <param name="issuerId">Reference to PS5 (0x80000000) or PS4 (0x81000100) hardware</param>
            public PsnCredential(string authCode, int issuerId)
            {
                AuthCode = authCode;
                IssuerId = issuerId;
            }
        }


        public class XboxLiveCredential : ICredential
        {
            public string Token { get; set; }
            public string Signature { get; set; }

            public XboxLiveCredential()
            {
            }
            /// <param name="token">Xbox Secure Token Service (XSTS) token</param>
            /// <param name="signature">Signature of the request</param>
            public XboxLiveCredential(string token, string signature)
            {
                Token = token;
                Signature = signature;
            }
        }

        public class StadiaCredential : ICredential
        {
            public string IdToken { get; set; }

            public StadiaCredential()
            {
            }

            public StadiaCredential(string idToken)
            {
                IdToken = idToken;
            }
        }

        public class EmailAndPasswordCredential : ICredential
        {
            /// <param name="email">Email address of this player</param>
            /// <param name="password">Password introduced by the user, will be hashed with a salt</param>
            public string Email { get; set; }
            public string Password { get; set; }
            public EmailAndPasswordCredential(string email, string password) {
                Email = email;
                Password = password;
            }
        }

        public class RefreshToken : ICredential
        {
            /// <summary>
            /// If refresh is null or empty, will try to use the one in cache.
            /// </summary>
            /// <param name="refresh">Token retrieved from validate at user creation</param>
            public string Refresh { get; set; }

            public RefreshToken()
            {
            }

            public RefreshToken(string refreshToken)
            {
                Refresh = refreshToken;
            }
        }

        public class SessionToken : ICredential
        {
            /// <summary>
            /// If session is null or empty, will try to use the one in cache.
            /// </summary>
            /// <param name="session">Token retireved from validate/session/create request</param>
            public string Session { get; set; }
            public SessionToken()
            {
            }

            public SessionToken(string sessionToken)
            {
                Session = sessionToken;
            }
        }
}
