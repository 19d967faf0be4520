/*
 * The store or platform ecosystem the game is distributed through, reported with telemetry.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum Ecosystem
    {
        Steam,
        Epic,
        Xbox,
        Playstation,
        Switch,
        Apple,
        Google,
        Standalone
    }
}
