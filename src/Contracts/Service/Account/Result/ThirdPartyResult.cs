/*
 * The player's third-party account links: the ones of the enabled providers and all others.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    public class ThirdPartyResult
    {
        public List<AccountLink> ParadoxAccountLinks
        {
            get;
            set;
        }

        public List<AccountLink> ThirdPartyAccountLinks
        {
            get;
            set;
        }

        /// <summary>
        /// Scans only ThirdPartyAccountLinks, not ParadoxAccountLinks, and returns true at the
        /// first link whose Provider matches; an empty list gives false.
        /// </summary>
        public bool IsLinkedTo(Provider provider)
        {
            foreach (AccountLink link in ThirdPartyAccountLinks)
            {
                if (link.Provider == provider)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both lists start empty, so IsLinkedTo on a freshly built instance returns false rather
        /// than iterating a null list.
        /// </summary>
        public ThirdPartyResult()
        {
            ParadoxAccountLinks = new List<AccountLink>();
            ThirdPartyAccountLinks = new List<AccountLink>();
        }
    }
}
