/*
 * Publishes work-in-progress mods and their new versions, and unpublishes mods.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    internal interface IModsPublishService
    {
        /// <summary>
        /// Both WIP variants take PublishWipData and return PublishResult, while the three update
        /// methods take PublishUpdateData and return PublishUpdateResult.
        /// </summary>
        Task<PublishResult> PublishWIP(PublishWipData publishWipData, FlowData flowData = null);
        Task<PublishResult> PublishV2WIP(PublishWipData publishWipData, FlowData flowData = null);
        /// <summary>
        /// isNewVersion defaults to false; UpdatePublishedModVersionV2 takes a version string as
        /// well.
        /// </summary>
        Task<PublishUpdateResult> PublishUpdateV1(PublishUpdateData inputData, bool isNewVersion = false, FlowData flowData = null);
        Task<PublishUpdateResult> PublishNewModVersionV2(PublishUpdateData publishNewModVersionData, FlowData flowData = null);
        Task<PublishUpdateResult> UpdatePublishedModVersionV2(PublishUpdateData publishUpdateData, string version, FlowData flowData = null);
        Task<Result> Unpublish(int modId, FlowData flowData = null);
    }
}
