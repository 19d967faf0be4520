/*
 * Third-party account links of the player: list, link and unlink each provider, and the state of
 * the auto-login prompt.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Result;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty
{
    public interface IThirdPartyService
    {
        /// <summary>
        /// Has a setter as well as a getter, so the Switch service can be assigned after the
        /// third-party service is made.
        /// </summary>
        INintendoSwitchService NintendoSwitch { get; set; }
        Task<GetAccountLinksResult> GetAccountLinks();
        /// <summary>
        /// Overload that takes an explicit credential, beside the parameterless one; both return
        /// the same GetAccountLinksResult.
        /// </summary>
        Task<GetAccountLinksResult> GetAccountLinks(ICredential credential);
        /// <summary>
        /// Returns a plain Task, so the caller gets back no Result and no success flag.
        /// </summary>
        Task SetAutoLoginPromptState(AutoLoginPromptState autoLoginPromptState);
        /// <summary>
        /// Link and Unlink have one overload per credential type, six each, matching every Provider
        /// value except Unknown.
        /// </summary>
        Task<Contracts.Result> Link(AppleSignInCredential credential);
        Task<Contracts.Result> Link(GoogleCredential credential);
        Task<Contracts.Result> Link(StadiaCredential credential);
        Task<Contracts.Result> Link(NintendoAccountCredential credential);
        Task<Contracts.Result> Link(PsnCredential credential);
        Task<Contracts.Result> Link(XboxLiveCredential credential);
        Task<Contracts.Result> Unlink(AppleSignInCredential credential);
        Task<Contracts.Result> Unlink(GoogleCredential credential);
        Task<Contracts.Result> Unlink(StadiaCredential credential);
        Task<Contracts.Result> Unlink(NintendoAccountCredential credential);
        Task<Contracts.Result> Unlink(PsnCredential credential);
        Task<Contracts.Result> Unlink(XboxLiveCredential credential);
        /// <summary>
        /// Unlinks by provider alone, without a credential.
        /// </summary>
        Task<Contracts.Result> Unlink(Provider provider);
    }
}
