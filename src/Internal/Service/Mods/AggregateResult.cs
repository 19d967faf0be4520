/*
 * Result of several steps: successful until a failed step is added, then failed with the error of
 * the first failed step.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    [Preserve]
    internal class AggregateResult : Result
    {
        public AggregateResult()
        {
            Success = true;
        }

        public void Add(Result result)
        {
            if (Success && result != null && !result.Success)
            {
                Success = false;
                Error = result.Error;
            }
        }
    }
}
