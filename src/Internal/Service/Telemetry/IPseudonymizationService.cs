/*
 * Gets the pseudonymous id of the player from the telemetry backend.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
    internal interface IPseudonymizationService
    {
        Task<PseudonymizationResult> GetPseudonymizedUserId();
    }
}
