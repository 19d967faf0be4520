/*
 * Pairs a field name with the error text for a rejected telemetry event.
 */
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class RejectedEvent
    {
        public string Field { get; set; }
        public string Error { get; set; }
    }
}
