/*
 * The player's game and social profiles: read them and create their display names.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Profile.Result;

namespace PRILALIO.SDK.Contracts.Service.Profile
{
    public interface IProfileService
    {
        Task<Contracts.Result> CreateGameDisplayName(string displayName);
        Task<Contracts.Result> CreateSocialDisplayName(string displayName);
        Task<GetProfileResult> Get();
    }
}
