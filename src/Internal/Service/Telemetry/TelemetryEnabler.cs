/*
 * Turns telemetry on once two conditions have been reported in either order: a positive age check
 * and all legal documents viewed. The second of the two setters to satisfy the pair starts a
 * one-time sequence. That sequence runs pseudonymization, falls back to a cached pseudonym on
 * failure, then fetches the whitelist. Only after both steps succeed does it set IsEnabled and
 * flush the events queued while telemetry was disabled.
 */
using PRILALIO.SDK.Contracts.Internal;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
    internal class TelemetryEnabler : ITelemetryEnabler
    {
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Null means not reported yet; only a true value in both fields lets the sequence run.
        /// </summary>
        private bool? _ageCheckStatus = null;
        private bool? _documentsViewed = null;
        /// <summary>
        /// This flag is set before any await, so a later trigger never repeats the sequence,
        /// including when pseudonymization or whitelisting failed the first time.
        /// </summary>
        private bool _pseudonymizationDone = false;

        private readonly Contracts.Service.Telemetry.ITelemetryService _telemetryService;

        public async Task SetAgeCheckStatus(bool bSuccess)
        {
            await SetAgeCheckStatus(bSuccess, null).ConfigureAwait(false);
        }

        public async Task SetAllLegalDocumentsViewedDone()
        {
            await SetAllLegalDocumentsViewedDone(null).ConfigureAwait(false);
        }

        internal async Task SetAgeCheckStatus(bool bPositive, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            // A later false value is stored, but it does not turn off telemetry that is already
            // enabled.
            _ageCheckStatus = bPositive;

            if(bPositive && _documentsViewed.HasValue && _documentsViewed.Value == true)
            {
                await PerformPseudonymizationAndWhitelistingSteps(fd).ConfigureAwait(true);
            }
        }

        internal async Task SetAllLegalDocumentsViewedDone(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            _documentsViewed = true;

            if (_ageCheckStatus.HasValue && _ageCheckStatus.Value == true)
            {
                await PerformPseudonymizationAndWhitelistingSteps(fd).ConfigureAwait(false);
            }
        }

        private async Task PerformPseudonymizationAndWhitelistingSteps(FlowData fd = null)
        {
            if (!_pseudonymizationDone)
            {
                _pseudonymizationDone = true;

                // An implementation other than TelemetryService skips the network steps and is
                // enabled immediately.
                if (_telemetryService is TelemetryService)
                {
                    bool pseudonymizationSuccess = (await (_telemetryService as TelemetryService).PerformPseudonymization().ConfigureAwait(false)).Success;
                    if (!pseudonymizationSuccess)
                    {
                        // When the live call fails, a previously cached pseudonym is enough to
                        // continue to whitelisting.
                        pseudonymizationSuccess = await (_telemetryService as TelemetryService).TrySetPseudonymizedUserIdFromCache().ConfigureAwait(false);
                    }

                    if (pseudonymizationSuccess)
                    {
                        bool whitelistingSucceed = (await (_telemetryService as TelemetryService).FetchWhitelist(fd).ConfigureAwait(false)).Success;

                        if (whitelistingSucceed)
                        {
                            await EnableTelemetry(fd).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    IsEnabled = true;
                }
            }
        }

        private async Task EnableTelemetry(FlowData fd)
        {
            // IsEnabled is set before the flush begins, so events raised during the flush are
            // treated as enabled.
            IsEnabled = true;
            await (_telemetryService as TelemetryService).SendEventsQueuedWhileDisabled(fd).ConfigureAwait(false);
        }

        internal TelemetryEnabler(Contracts.Service.Telemetry.ITelemetryService telemetryService)
        {
            _telemetryService = telemetryService;
            IsEnabled = false;
            _pseudonymizationDone = false;
        }
    }
}
