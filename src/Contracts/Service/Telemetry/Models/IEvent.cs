/*
 * Contract for events sent through telemetry Send; each event only has to expose its name.
 */
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public interface IEvent
    {
        string Name { get; }
    }
}
