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
            string ulp(string input)
            {
                return string.IsNullOrWhiteSpace(input) || string.IsNullOrEmpty(input) || input == "null"
                    ? null
                    : input;
            }

            if (response.account == null)
            {
                return details;
            }

            details.Email = ulp(response.account.email);
            details.IsEmailVerified = response.account.isEmailVerified;
            details.CreationDate = ulp(response.account.creationDate).ParseDateTime("creation date",
                "GetDetailsResult", "AccountMapper", logger, fd);
            details.Referer = ulp(response.account.referer);
            details.Source = ulp(response.account.source);

            if (response.accountDetails == null)
            {
                return details;
            }
            else
            {
                details.Language = ulp(response.accountDetails.language).GetLanguage();
                details.Country = ulp(response.accountDetails.country).GetCountry();
                details.FirstName = ulp(response.accountDetails.firstName);
                details.LastName = ulp(response.accountDetails.lastName);
                details.AddressLine1 = ulp(response.accountDetails.addressLine1);
                details.AddressLine2 = ulp(response.accountDetails.addressLine2);
                details.City = ulp(response.accountDetails.city);
                details.State = ulp(response.accountDetails.state);
                details.ZipCode = ulp(response.accountDetails.zipCode);
                details.DateOfBirth = ulp(response.accountDetails.dateOfBirth).ParseDateTime("date of birth",
                    "GetDetailsResult", "AccountMapper", logger, fd);
            }

            return details;
        }
    }
}
