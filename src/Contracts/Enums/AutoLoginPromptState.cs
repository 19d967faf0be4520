/*
 * States of the third-party auto-login prompt: not shown, accepted or rejected.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum AutoLoginPromptState
    {
        PromptNotShown,
        AutoLoginAccepted,
        AutoLoginRejected
    }
}
