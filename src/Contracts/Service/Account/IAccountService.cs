/*
 * The player's account and session: create, log in and out, restore the session at startup,
 * read and update the details, and reset the password.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;

namespace PRILALIO.SDK.Contracts.Service.Account
{
    /// <summary>
    /// Create, Login and Exists all return result types built on LoginResult or the shared
    /// Contracts.Result.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// A four-argument call binds here rather than to the longer overload, because C# prefers
        /// the candidate that needs no default values filled in.
        /// </summary>
        Task<CreateResult> Create(EmailAndPasswordCredential emailAndPassword, Language language, Country country, DateTime dateOfBirth);
        /// <summary>
        /// Has the same four required parameters, then optional ones that default to null, except
        /// marketingPermission, which defaults to false.
        /// </summary>
        Task<CreateResult> Create(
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
            bool marketingPermission = false);
        /// <summary>
        /// Every parameter is optional; the enum and date ones are nullable so that they can
        /// default to null like the strings.
        /// </summary>
        Task<Contracts.Result> UpdateDetails(
            Language? language = null,
            Country? country = null,
            DateTime? dateOfBirth = null,
            string firstName = null,
            string lastName = null,
            string addressLine1 = null,
            string addressLine2 = null,
            string city = null,
            string state = null,
            string zipCode = null);
        Task<GetDetailsResult> GetDetails();
        /// <summary>
        /// Exists and Login accept any ICredential, while Create accepts only an email-and-password
        /// credential.
        /// </summary>
        Task<ExistsResult> Exists(ICredential credential);
        Task<LoginResult> Login(ICredential credential);
        Task<Contracts.Result> Logout();
        Task<Contracts.Result> ResetPassword(string email);
        /// <summary>
        /// The returned StartupResult sets IsLoggedIn from the Success of the login it wraps.
        /// </summary>
        Task<StartupResult> Startup();
    }
}
