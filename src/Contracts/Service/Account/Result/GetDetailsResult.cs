/*
 * The player's account details.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    /// <summary>
    /// Result class for <see cref="IAccountService.GetDetails"/>.
    /// </summary>
    public class GetDetailsResult : Contracts.Result
    {
        /// <summary>
        /// Email address associated with the player's account.
        /// </summary>
        public String Email
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the account's email address has been verified.
        /// </summary>
        public bool IsEmailVerified
        {
            get;
            set;
        }

        /// <summary>
        /// The date the associated account was created in local time.
        /// </summary>
        public DateTime? CreationDate
        {
            get;
            set;
        }

        /// <summary>
        /// What third party (such as a referring friend) referred the player in to the service.
        /// </summary>
        public String Referer
        {
            get;
            set;
        }

        /// <summary>
        /// What service (or webpage) referred the player in to our service.
        /// </summary>
        public String Source
        {
            get;
            set;
        }

        /// <summary>
        /// Language for the player's locale.
        /// </summary>
        public Language? Language
        {
            get;
            set;
        }

        /// <summary>
        /// Country for the player's locale.
        /// </summary>
        public Country? Country
        {
            get;
            set;
        }

        /// <summary>
        /// The player's birthday.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get;
            set;
        }

        /// <summary>
        /// The player's first name.
        /// </summary>
        public String FirstName
        {
            get;
            set;
        }

        /// <summary>
        /// The player's last name.
        /// </summary>
        public String LastName
        {
            get;
            set;
        }

        /// <summary>
        /// First line of the player's street address.
        /// </summary>
        public String AddressLine1
        {
            get;
            set;
        }

        /// <summary>
        /// Second line of the player's street address.
        /// </summary>
        public String AddressLine2
        {
            get;
            set;
        }

        /// <summary>
        /// City of the player's residence.
        /// </summary>
        public String City
        {
            get;
            set;
        }

        /// <summary>
        /// State of the player's residence.
        /// </summary>
        public String State
        {
            get;
            set;
        }

        /// <summary>
        /// Zip code of the player's residence.
        /// </summary>
        public String ZipCode
        {
            get;
            set;
        }

        public GetDetailsResult() : base() { }
    }
}
