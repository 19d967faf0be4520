/*
 * The required telemetry calls that are queued while telemetry is disabled.
 */
namespace PRILALIO.SDK.Internal.Service.Telemetry.Enums
{
    internal enum RequiredTelemetryCall
    {
        Start,
        Exit,
        Login,
        Create
    }
}
