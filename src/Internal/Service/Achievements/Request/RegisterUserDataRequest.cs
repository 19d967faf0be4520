/*
 * One body item of the progress PUT. A list of these items, one per achievement, forms the whole
 * request body.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Request
{
    [Preserve]
    internal class RegisterUserDataRequest
    {
        [Preserve] public string id;

        [Preserve] public bool isAchieved;

        [Preserve] public int progress;
    }
}
