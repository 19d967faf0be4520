/*
 * Whether the player is under age. No source of the age is known on any platform, so the answer
 * is always Unknown; telemetry is told that the player is not known to be under age.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Service.Telemetry;

namespace PRILALIO.SDK.Internal.Service.Account
{
    internal class AgeCheck
    {
        private Context InternalContext;

        public AgeCheck(Context internalContext)
        {
            InternalContext = internalContext;
        }

        public enum UserUnderAge { Yes, No, Unknown }

        public async Task<UserUnderAge> IsUserUnderAgeAsync(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            InternalContext.Log("AgeCheck.IsUserUnderAgeAsync", LogLevel.L1_Debug, fd);
            Task<UserUnderAge> task = new Task<UserUnderAge>(delegate () { return IsUserUnderAge(); });
            task.RunSynchronously();
            UserUnderAge userUnderAge = await task;
            if (InternalContext.Telemetry is TelemetryService telemetryService)
            {
                await telemetryService.SetAgeCheckStatus(userUnderAge != UserUnderAge.Yes).ConfigureAwait(false);
            }
            return userUnderAge;
        }

        private UserUnderAge IsUserUnderAge(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            InternalContext.Log("AgeCheck.IsUserUnderAge", LogLevel.L1_Debug, fd);
            return UserUnderAge.Unknown;
        }
    }
}
