/*
 * The backend a context targets. On Local, the mods setup uses a bypass message validator.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum BackendEnvironment
    {
        Local,
        Sandbox,
        Staging,
        Test,
        Live,
    }
}
