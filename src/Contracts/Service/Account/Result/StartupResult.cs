/*
 * A startup: the login from the cached session or third-party auto login, or a logged-out state.
 */
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    public class StartupResult : LoginResult
    {
        public bool IsLoggedIn
        {
            get;
            set;
        }

        public AutoLoginPromptState AutoLoginPromptState
        {
            get;
            set;
        }

        public StartupResult() : base()
        {
            IsLoggedIn = false;
            AutoLoginPromptState = AutoLoginPromptState.PromptNotShown;
        }

        /// <summary>
        ///     Copy <see cref="LoginResult"/> constructor.
        /// </summary>
        /// <param name="login">Login result.
        /// Will copy all members to <see cref="StartupResult"/>.
        /// </param>
        public StartupResult(
            LoginResult login,
            AutoLoginPromptState autoLoginPromptState = AutoLoginPromptState.PromptNotShown
        ) : base(login)
        {
            IsLoggedIn = login.Success;
            AutoLoginPromptState = autoLoginPromptState;
        }
    }
}
