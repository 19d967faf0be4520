namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// Extend Credential to enable new means to login/connect via an external platform
        /// </summary>
        public abstract class Credential
        {

            protected Credential() { }

            public abstract class ThirdParty : Credential
            {
                protected ThirdParty() { }

                public class AppleSignIn : ThirdParty
                {
                    public string Id_Token { get; set; }

                    public AppleSignIn()
                    {
                    }
                    /// <param name="id_token">Identity token from apple</param>
                    public AppleSignIn(string id_token)
                    {
                        this.Id_Token = id_token;
                    }
                }
                
                public class Google : ThirdParty
                {
                    public string IdToken { get; set; }

                    public Google()
                    {
                    }

                    public Google(string idToken)
                    {
                        IdToken = idToken;
                    }
                }

                public class NintendoAccount : ThirdParty
                {
                    public string Token { get; set; }

                    public NintendoAccount()
                    {
                    }
                    /// <param name="token">Token from Nintendo account</param>
                    public NintendoAccount(string token)
                    {
                        Token = token;
                    }
                }

                public class PSN : ThirdParty
                {
                    public string AuthCode { get; set; }
                    public int IssuerId { get; set; }

                    public PSN()
                    {
                    }
                    /// <param name="authCode">Token retrieved from Sony PSN API</param>
                    /// <param name="issuerId">Reference to PS5 (0x80000000) or PS4 (0x81000100) hardware</param>
                    public PSN(string authCode, int issuerId)
                    {
                        AuthCode = authCode;
                        IssuerId = issuerId;
                    }
                }


                public class XboxLive : ThirdParty
                {
                    public string Token { get; set; }
                    public string Signature { get; set; }

                    public XboxLive()
                    {
                    }
                    /// <param name="token">Xbox Secure Token Service (XSTS) token</param>
                    /// <param name="signature">Signature of the request</param>
                    public XboxLive(string token, string signature)
                    {
                        Token = token;
                        Signature = signature;
                    }
                }
            }
            
            public class EmailAndPassword : Credential
            {
                /// <param name="email">Email address of this player</param>
                /// <param name="password">Password introduced by the user, will be hashed with a salt</param>
                public string Email { get; set; }
                public string Password { get; set; }
                public EmailAndPassword(string email, string password) {
                    Email = email;
                    Password = password;
                }
            }

            public class RefreshToken : Credential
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

            public class SessionToken : Credential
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
    }
}
