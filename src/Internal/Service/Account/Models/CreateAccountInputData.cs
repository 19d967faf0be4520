/*
 * Collects typed sign-up input and flattens it into the nested request body sent for account
 * creation. ToAccountCreateDescRequest copies the credential's email and password and the
 * attribution strings to the top level. It then splits the remaining values into a details child
 * and an options child, turning the typed language, country and date into strings on the way.
 */
using System;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Util;
using static PRILALIO.SDK.Contracts.StandardConstantValues;

namespace PRILALIO.SDK.Internal.Service.Account.Models
{
    internal class CreateAccountInputData
    {
        /// <summary>
        /// Must be set before conversion: its Email and Password are read without a null check, so
        /// a null credential throws NullReferenceException.
        /// </summary>
        internal EmailAndPasswordCredential EmailAndPassword { get; set; }

        internal Language Language { get; set; }

        internal Country Country { get; set; }

        /// <summary>
        /// Not nullable, so if never assigned it holds DateTime.MinValue and is sent as 0001-01-01.
        /// </summary>
        internal DateTime DateOfBirth { get; set; }

        internal string Source { get; set; }

        internal string Referer { get; set; }

        internal string SourceService { get; set; }

        internal string Campaign { get; set; }

        internal string Medium { get; set; }

        internal string Channel { get; set; }

        internal string FirstName { get; set; }

        internal string LastName { get; set; }

        internal string AddressLine1 { get; set; }

        internal string AddressLine2 { get; set; }

        internal string City { get; set; }

        internal string State { get; set; }

        internal string ZipCode { get; set; }

        internal string EmailTemplate { get; set; }

        internal string LandingUrl { get; set; }

        internal string RefererAccount { get; set; }

        internal bool MarketingPermission { get; set; }

        internal AccountCreateDescRequest ToAccountCreateDescRequest()
        {
            // Language goes through ToIetfTagLanguageString and Country through the enum name. The
            // date uses the fixed yyyy-MM-dd pattern with Defaults.Culture, so 5 March 1990
            // becomes 1990-03-05 whatever the device culture.
            return new AccountCreateDescRequest
            {
                email = EmailAndPassword.Email,
                password = EmailAndPassword.Password,
                source = Source,
                referer = Referer,
                sourceService = SourceService,
                campaign = Campaign,
                medium = Medium,
                channel = Channel,
                details = new AccountCreateDetailsRequest
                {
                    language = Language.ToIetfTagLanguageString(),
                    country = Country.ToString(),
                    dateOfBirth = DateOfBirth.ToString("yyyy-MM-dd", Defaults.Culture),
                    firstName = FirstName,
                    lastName = LastName,
                    addressLine1 = AddressLine1,
                    addressLine2 = AddressLine2,
                    city = City,
                    state = State,
                    zipCode = ZipCode
                },
                options = new AccountCreateOptionsRequest
                {
                    emailTemplate = EmailTemplate,
                    landingUrl = LandingUrl,
                    refererAccount = RefererAccount,
                    marketingPermission = MarketingPermission
                }
            };
        }
    }
}
