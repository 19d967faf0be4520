/*
 * TEMPORARY, to be merged into Context.cs: the Legal, Loyalty and Telemetry services of the context
 * and the pseudonymized telemetry identity that the telemetry requests carry.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Internal.Service.Legal;
using PRILALIO.SDK.Internal.Service.Loyalty;
using PRILALIO.SDK.Internal.Service.Telemetry;

namespace PRILALIO.SDK
{
        public partial class Context
        {
            private ILegalService legal;
            private ILoyaltyService loyalty;
            private ITelemetryService telemetry;

            public ILegalService Legal => legal ??= new LegalService(this);

            public ILoyaltyService Loyalty => loyalty ??= new LoyaltyService(this);

            public ITelemetryService Telemetry => telemetry ??= new TelemetryService(this, new PseudonymizationService(this));

            internal string PseudonymizedId { get; private set; }

            internal string TelemetryUserIdType { get; private set; }

            /// <summary>
            /// Sets the id and id type that telemetry sends as user_id and user_id_type, and keeps
            /// them in the player cache, where a later failed pseudonymization finds them.
            /// </summary>
            internal async Task SetTelemetryData(string pseudonymizedId, string userIdType)
            {
                PseudonymizedId = pseudonymizedId;
                TelemetryUserIdType = userIdType;
                await StateCache.Player.SetPseudonymizedUserId(pseudonymizedId, userIdType).ConfigureAwait(false);
            }
        }
}
