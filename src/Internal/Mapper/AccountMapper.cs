/*
 * Copies a parsed account-details response into a caller-supplied GetDetailsResult and returns
 * that same instance. Every string passes through a local normalizer before it is stored. Dates go
 * through ParseDateTime, which is given the logger and flow data for reporting. Account fields are
 * filled first and profile fields second, and each stage stops early when its section of the
 * response is missing.
 */
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Internal.Service.Account.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal static class AccountMapper
    {
        internal static GetDetailsResult FromGetDetailsResponse(this GetDetailsResult details,
            GetDetailsResponse response, ILogger logger = null, FlowData fd = null)
        {
            // Treats null, blank or whitespace-only text and the literal text "null" as absent, so
            // "  " and "null" both become null while " Bob " is kept as it is.
            string fixJsonValue(string input)
            {
                return string.IsNullOrWhiteSpace(input) || string.IsNullOrEmpty(input) || input == "null"
                    ? null
                    : input;
            }

            // With no account section, nothing is copied and the result's existing values stay as
            // they were.
            if (response.account == null)
            {
                return details;
            }

            details.Email = fixJsonValue(response.account.email);
            details.IsEmailVerified = response.account.isEmailVerified;
            details.CreationDate = fixJsonValue(response.account.creationDate).ParseDateTime("creation date",
                "GetDetailsResult", "AccountMapper", logger, fd);
            details.Referer = fixJsonValue(response.account.referer);
            details.Source = fixJsonValue(response.account.source);

            // With no profile section, the account fields above are already set, so the result is
            // partly filled rather than empty.
            if (response.accountDetails == null)
            {
                return details;
            }
            else
            {
                details.Language = fixJsonValue(response.accountDetails.language).GetLanguage();
                details.Country = fixJsonValue(response.accountDetails.country).GetCountry();
                details.FirstName = fixJsonValue(response.accountDetails.firstName);
                details.LastName = fixJsonValue(response.accountDetails.lastName);
                details.AddressLine1 = fixJsonValue(response.accountDetails.addressLine1);
                details.AddressLine2 = fixJsonValue(response.accountDetails.addressLine2);
                details.City = fixJsonValue(response.accountDetails.city);
                details.State = fixJsonValue(response.accountDetails.state);
                details.ZipCode = fixJsonValue(response.accountDetails.zipCode);
                details.DateOfBirth = fixJsonValue(response.accountDetails.dateOfBirth).ParseDateTime("date of birth",
                    "GetDetailsResult", "AccountMapper", logger, fd);
            }

            return details;
        }
    }
}
