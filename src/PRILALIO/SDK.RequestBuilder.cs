using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;

using static PRILALIO.Network.HTTP;

namespace PRILALIO
{
    using TinyJson;

    public static partial class SDK
    {
        /// <summary>
        /// Internal usage only
        /// All arguments have to be evaluated ahead of time
        /// </summary>
        private class _RequestBuilder
            public _RequestBuilder SetAuthHeader(Credential.ThirdParty.AppleSignIn credential)
            {
                if (!string.IsNullOrEmpty(credential.Id_Token))
                {
                    SetAuthHeader(
                        new _appleSignInAuth(
                            credential.Id_Token)
                        .ToJson());
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Apple SignIn credentials";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetBody(Credential.ThirdParty.AppleSignIn credential)
            {
                var body = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(credential.Id_Token))
                {
                    body.Add("id_token", credential.Id_Token);
                    SetBody(body);
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Apple SignIn credentials";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetAuthHeader(Credential.EmailAndPassword credential)
            {
                using var sha256 = SHA256.Create();
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(credential.Password + "<PASSWORD_SALT>"));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("x2", Culture));
                }
                return SetAuthHeader(new _hawkAuth(credential.Email, builder.ToString()).ToJson());
            }

            public _RequestBuilder SetAuthHeader(Credential.ThirdParty.Google credential)
            {
                if (!string.IsNullOrEmpty(credential.IdToken))
                {
                    SetAuthHeader(
                        new _googleAuth(
                            credential.IdToken)
                        .ToJson());
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Google credentials";
                    Log(errorMessage, LogLevel.L3_Error);
                    SetError(Error.InternalError.ThirdPartyException, errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetBody(Credential.ThirdParty.Google credential)
            {
                var body = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(credential.IdToken))
                {
                    body.Add("id_token", credential.IdToken);
                    SetBody(body);
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Google credentials";
                    Log(errorMessage, LogLevel.L3_Error);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetAuthHeader(Credential.ThirdParty.NintendoAccount credential)
            {
                if (!string.IsNullOrEmpty(credential.Token))
                {
                    SetAuthHeader(
                        new _nintendoAccountAuth(
                            credential.Token)
                        .ToJson());
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Nintendo credentials from NintendoSDK";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetBody(Credential.ThirdParty.NintendoAccount credential)
            {
                Dictionary<string, string> body = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(credential.Token))
                {
                    body.Add("token", credential.Token);
                    SetBody(body);
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Nintendo credentials from NintendoSDK";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetAuthHeader(Credential.ThirdParty.PSN credential)
            {
                if (!string.IsNullOrEmpty(credential.AuthCode))
                {
                    return SetAuthHeader(
                        new _psnAuth(
                            credential.AuthCode,
                            credential.IssuerId)
                        .ToJson());
                }
                string errorMessage = "Cannot automatically retrieve PSN credentials";
                internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                SetError(Error.InternalError.ThirdPartyException, errorMessage);

                return this;
            }

            public _RequestBuilder SetBody(Credential.ThirdParty.PSN credential)
            {
                if (!string.IsNullOrEmpty(credential.AuthCode))
                {
                    return SetBody(new _psnAuth(credential.AuthCode, credential.IssuerId).psn);
                }
                string errorMessage = "Cannot automatically retrieve PSN credentials";
                internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                SetError(Error.InternalError.ThirdPartyException, errorMessage);

                return this;
            }

            public _RequestBuilder SetAuthHeader(Credential.RefreshToken credential)
            {
                if (string.IsNullOrEmpty(credential.Refresh))
                {
                    string refreshToken = internalContext.Cache.Session.RefreshToken;
                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        return SetAuthHeader(
                            new _renewalAuth(
                                refreshToken)
                            .ToJson());
                    }
                    return this;
                }
                return SetAuthHeader(
                    new _renewalAuth(
                        credential.Refresh)
                    .ToJson());
            }
            public _RequestBuilder SetAuthHeader(Credential.SessionToken credential)
            {
                if (string.IsNullOrEmpty(credential.Session))
                {
                    string sessionToken = internalContext.Cache.Session.SessionToken;
                    if (!string.IsNullOrEmpty(sessionToken))
                    {
                        return SetAuthHeader(
                            new _sessionAuth(
                                sessionToken)
                            .ToJson());
                    }
                    return this;
                }
                return SetAuthHeader(
                    new _sessionAuth(
                        credential.Session)
                    .ToJson());
            }

            public _RequestBuilder SetAuthHeader(Credential.ThirdParty.XboxLive credential)
            {
                if (!string.IsNullOrEmpty(credential.Token) && !string.IsNullOrEmpty(credential.Signature))
                {
                    SetAuthHeader(credential.Token);
                    AddHeader("Signature", credential.Signature);
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Xbox credentials from XDK";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetBody(Credential.ThirdParty.XboxLive credential)
            {
                Dictionary<string, string> body = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(credential.Token) && !string.IsNullOrEmpty(credential.Signature))
                {
                    body.Add("xsts_token", credential.Token);
                    body.Add("xsts_signature", credential.Signature);
                    SetBody(body);
                }
                else
                {
                    string errorMessage = "Cannot automatically retrieve Xbox credentials";
                    internalContext.Log(errorMessage, LogLevel.L3_Error, null);
                    SetError(
                        Error.InternalError.ThirdPartyException,
                        errorMessage);
                }

                return this;
            }

            public _RequestBuilder SetAuthHeader(Credential credential)
            {
                if (credential is Credential.EmailAndPassword)
                {
                    return SetAuthHeader(credential as Credential.EmailAndPassword);
                }

                if (credential is Credential.RefreshToken)
                {
                    return SetAuthHeader(credential as Credential.RefreshToken);
                }

                if (credential is Credential.SessionToken)
                {
                    return SetAuthHeader(credential as Credential.SessionToken);
                }

                if (credential is Credential.ThirdParty.PSN)
                {
                    return SetAuthHeader(credential as Credential.ThirdParty.PSN);
                }

                if (credential is Credential.ThirdParty.XboxLive)
                {
                    return SetAuthHeader(credential as Credential.ThirdParty.XboxLive);
                }

                if (credential is Credential.ThirdParty.NintendoAccount)
                {
                    return SetAuthHeader(credential as Credential.ThirdParty.NintendoAccount);
                }

                if (credential is Credential.ThirdParty.AppleSignIn)
                {
                    return SetAuthHeader(credential as Credential.ThirdParty.AppleSignIn);
                }

                if (credential is Credential.ThirdParty.Google)
                {
                    return SetAuthHeader(credential as Credential.ThirdParty.Google);
                }

                Log(string.Format(Culture, "Unknown Credential type set in Auth header: \"{0}\", " +
                    "the type has not been implemented in " +
                    "PRILALIO.SDK._RequestBuilder.SetAuthHeader(Credential)",
                    credential.ToString()));
                return this;
            }

            public _RequestBuilder SetAuthHeader()
            {
                return SetAuthHeader(new Credential.SessionToken());
            }

            public _RequestBuilder SetBody(Credential credential)
            {
                if (credential is Credential.ThirdParty.PSN)
                {
                    return SetBody(credential as Credential.ThirdParty.PSN);
                }

                if (credential is Credential.ThirdParty.XboxLive)
                {
                    return SetBody(credential as Credential.ThirdParty.XboxLive);
                }

                if (credential is Credential.ThirdParty.NintendoAccount)
                {
                    return SetBody(credential as Credential.ThirdParty.NintendoAccount);
                }

                if (credential is Credential.ThirdParty.AppleSignIn)
                {
                    return SetBody(credential as Credential.ThirdParty.AppleSignIn);
                }

                if (credential is Credential.ThirdParty.Google)
                {
                    return SetBody(credential as Credential.ThirdParty.Google);
                }

                Log(string.Format(Culture, "Unknown Credential type set in Body: \"{0}\", " +
                    "the type has not been implemented in " +
                    "PRILALIO.SDK._RequestBuilder.SetBody(Credential)",
                    credential.ToString()));
                return this;
            }

/// <summary>
/// Internal Class only
/// </summary>
            private class _appleSignInAuth
            {
                public _appleSignIn apple;

                public _appleSignInAuth(string token)
                {
                    apple = new _appleSignIn();
                    apple.id_token = token;
                }

                public class _appleSignIn
                {
                    public string id_token;
                }
            }

            private class _hawkAuth
            {
                public _hawk hawk;

                public _hawkAuth(string email, string hash)
                {
                    hawk = new _hawk();
                    hawk.email = email;
                    hawk.hash = hash;
                }

                public class _hawk
                {
                    public string email;

                    [DataMember(Name = "sha256(password+salt)")]
                    public string hash;
                }
            }

            private class _googleAuth
            {
                public _google google;

                public _googleAuth(string id_token)
                {
                    google = new _google();
                    google.id_token = id_token;
                }

                public class _google
                {
                    public string id_token;
                }
            }

            private class _nintendoAccountAuth
            {
                public _nintendoAccount nintendo;

                public _nintendoAccountAuth(string token)
                {
                    nintendo = new _nintendoAccount();
                    nintendo.token = token;
                }

                public class _nintendoAccount
                {
                    public string token;
                }
            }

            private class _psnAuth
            {
                public _psn psn;

                public _psnAuth(string code, int issuer)
                {
                    psn = new _psn();
                    psn.code = code;
                    psn.redirect_uri = "orbis://games";
                    psn.issuer = issuer.ToString();
                }

                public class _psn
                {
                    public string code;
                    public string redirect_uri;
                    public string issuer;
                }
            }

            private class _psnAuthV2
            {
                public _psnv2 psnv2;

                public _psnAuthV2(string code, int issuer)
                {
                    psnv2 = new _psnv2();
                    psnv2.authorization_code = code;
                    psnv2.redirect_uri = "orbis://games";
                    psnv2.issuer = issuer.ToString();
                }

                public class _psnv2
                {
                    public string authorization_code;
                    public string redirect_uri;
                    public string issuer;
                }
            }

            private class _renewalAuth
            {
                public _renewal renewal;

                public _renewalAuth(string token)
                {
                    renewal = new _renewal();
                    renewal.token = token;
                }

                public class _renewal
                {
                    public string token;
                }
            }

            private class _sessionAuth
            {
                public _session session;

                public _sessionAuth(string token)
                {
                    session = new _session();
                    session.token = token;
                }

                public class _session
                {
                    public string token;
                }
            }

            }
        }
    }
}
