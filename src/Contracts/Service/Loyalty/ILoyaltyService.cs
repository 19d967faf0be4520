/*
 * Loyalty of the logged-in user: register events, read point totals and campaign status.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Loyalty.Result;

namespace PRILALIO.SDK.Contracts.Service.Loyalty
{
    public interface ILoyaltyService
    {
        Task<Contracts.Result> RegisterEvent(string @event, string type);

        Task<UserPointsResult> GetPoints(string pointType = null);

        Task<LoyaltyStatusResult> GetStatus(string @event = null, string type = null);
    }
}
