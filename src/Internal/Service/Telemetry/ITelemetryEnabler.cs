/*
 * Consent state of telemetry: enabled once the age check and the legal documents are both done.
 */
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
    internal interface ITelemetryEnabler
    {
        bool IsEnabled { get; }

        Task SetAgeCheckStatus(bool bSuccess);

        Task SetAllLegalDocumentsViewedDone();
    }
}
