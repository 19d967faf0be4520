/*
 * A login that created the account first.
 */
namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    public class CreateResult : LoginResult
    {
        /// <summary>
        ///     Default <see cref="CreateResult"/> constructor.
        /// </summary>
        public CreateResult() : base() { }
        /// <summary>
        ///     Copy <see cref="LoginResult"/> constructor.
        /// </summary>
        /// <param name="login">Login result.
        /// Will copy all members to <see cref="CreateResult"/>.
        /// </param>
        public CreateResult(
            LoginResult login
        ) : base(login) { }
    }
}
