/*
 * Severity levels numbered 0 to 4, with L9_None set apart at 999.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum LogLevel
    {
        L0_Info,
        L1_Debug,
        L2_Warning,
        L3_Error,
        L4_Fatal,
        L9_None = 999,
    }
}
