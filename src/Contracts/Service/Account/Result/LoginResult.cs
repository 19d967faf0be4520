/*
 * A login: the user, session, trust level, unviewed legal documents and third-party links.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    public class LoginResult : Contracts.Result
    {
        public List<Document> LegalDocuments
        {
            get;
            set;
        }

        public string UserId
        {
            get;
            set;
        }

        public string SessionToken
        {
            get;
            set;
        }

        public TrustLevel TrustLevel
        {
            get;
            set;
        }

        public ThirdPartyResult ThirdParty
        {
            get;
            set;
        }

        public LoginResult() : base()
        {
            TrustLevel = TrustLevel.Undefined;
            ThirdParty = new ThirdPartyResult();
        }

        /// <summary>
        ///     Copy <see cref="LoginResult"/> constructor.
        /// </summary>
        /// <param name="login">Login result.
        /// Will copy all members to <see cref="LoginResult"/>.
        /// </param>
        public LoginResult(
            LoginResult login
        ) : base(login)
        {
            LegalDocuments = login.LegalDocuments;
            UserId = login.UserId;
            SessionToken = login.SessionToken;
            TrustLevel = login.TrustLevel;
            ThirdParty = login.ThirdParty;
        }
    }
}
