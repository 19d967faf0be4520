/*
 * Holds optional changes to an account's details and turns them into an
 * AccountCreateDetailsRequest. Any input can be left unset: the nullable enums and date become
 * null through ?., and unset strings stay null.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Util;
using static PRILALIO.SDK.Contracts.StandardConstantValues;

namespace PRILALIO.SDK.Internal.Service.Account.Models
{
    internal class UpdateAccountDetailsInputData
    {
        internal Language? Language { get; set; }

        internal Country? Country { get; set; }

        internal DateTime? DateOfBirth { get; set; }

        internal string FirstName { get; set; }

        internal string LastName { get; set; }

        internal string AddressLine1 { get; set; }

        internal string AddressLine2 { get; set; }

        internal string City { get; set; }

        internal string State { get; set; }

        internal string ZipCode { get; set; }

        internal AccountCreateDetailsRequest ToAccountCreateDetailsRequest()
        {
            // Language is written with ToIetfTagLanguageString, as sign-up does, so the two paths
            // send the same string for the same value.
            // A date of 5 March 1990 becomes 1990-03-05, and a null date stays null.
            return new AccountCreateDetailsRequest
            {
                language = Language?.ToIetfTagLanguageString(),
                country = Country?.ToString(),
                dateOfBirth = DateOfBirth?.ToString("yyyy-MM-dd", Defaults.Culture),
                firstName = FirstName,
                lastName = LastName,
                addressLine1 = AddressLine1,
                addressLine2 = AddressLine2,
                city = City,
                state = State,
                zipCode = ZipCode
            };
        }
    }
}
