/*
 * The calls of the mods backend: mods, playsets, load orders, publishing and file uploads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Request;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Every method returns a Task of Result or of a result type named for its call, and every
    /// method takes an optional FlowData as its last parameter, defaulting to null.
    /// </summary>
    internal interface IModsBackendApiService
    {
        Task<Result> MarkAsEnabled(int modId, int playsetId, FlowData flowData = null);
        Task<Result> MarkAsDisabled(int modId, int playsetId, FlowData flowData = null);
        /// <summary>
        /// The bulk variants take a List of mod ids for one playset, where MarkAsEnabled and
        /// MarkAsDisabled take a single int id.
        /// </summary>
        Task<Result> EnableBulk(List<int> modIds, int playsetId, FlowData flowData = null);
        Task<Result> DisableBulk(List<int> modIds, int playsetId, FlowData flowData = null);
        /// <summary>
        /// Subscribing takes int-string pairs from any IEnumerable, not bare ids, and returns its
        /// own MarkAsSubscribedResult.
        /// </summary>
        Task<MarkAsSubscribedResult> MarkAsSubscribed(IEnumerable<KeyValuePair<int, string>> mods, int playsetId, FlowData flowData = null);
        Task<Result> MarkAsUnsubscribed(int modId, int playsetId, FlowData flowData = null);
        /// <summary>
        /// version and os both default to null, so a call may give only the mod id.
        /// </summary>
        Task<GetDetailsResult> GetDetails(int modId, string version = null, string os = null, FlowData flowData = null);
        Task<GetGameDataResult> GetGameData(FlowData flowData = null);
        Task<GetModVersionsResult> GetVersions(int modId, FlowData flowData = null);
        Task<ModSearchResult> Search(SearchData searchData, FlowData flowData = null);
        Task<Result> Report(int modId, ReportReason reason, string description, FlowData flowData = null);
        Task<RateResult> Rate(int modId, int rating, FlowData flowData = null);
        Task<GetUserRatingResult> GetUserRating(int modId, FlowData flowData = null);
        /// <summary>
        /// playsetId is a nullable int defaulting to null, so a call may leave out the playset.
        /// </summary>
        Task<ModDependenciesResult> GetAllDependencies(List<int> mods, int? playsetId = null, FlowData flowData = null);
        /// <summary>
        /// amount is a nullable int defaulting to null, and searchQuery defaults to null too.
        /// </summary>
        Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null, FlowData flowData = null);
        Task<Result> SetLoadOrder(List<ModLoadOrder> modActivationOrderList, int playsetId, FlowData flowData = null);
        Task<LoadOrderResult> ResetLoadOrder(int playsetId, FlowData flowData = null);
        Task<CreatePlaysetResult> CreatePlayset(string playsetName, FlowData flowData = null);
        Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName, FlowData flowData = null);
        Task<Result> DeletePlayset(int playsetId, FlowData flowData = null);
        Task<ListAllPlaysetsResult> ListAllPlaysets(FlowData flowData = null);
        Task<ListSubscribedModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = null, int? page = null, FlowData flowData = null);
        /// <summary>
        /// page and limit are nullable but have no defaults, so every caller passes both, null
        /// included; the order is page then limit, the reverse of ListModsInPlayset.
        /// </summary>
        Task<ListOfFeaturedModsResult> GetFeaturedModsLists(int? page, int? limit, FlowData flowData = null);
        Task<ListSubscribedResult> GetAllSubscribed(FlowData flowData = null);
        /// <summary>
        /// v2 defaults to false; PublishNewModVersion and PatchModVersion are also keyed by an int
        /// modId, and PatchModVersion also takes a version string.
        /// </summary>
        Task<PublishResult> Publish(PublishRequest inputData, bool v2 = false, FlowData flowData = null);
        Task<PublishUpdateResult> PublishUpdate(PublishUpdateRequest inputData, FlowData flowData = null);
        Task<PublishUpdateResult> PublishNewModVersion(PublishNewModVersionRequest inputData, int modId, FlowData flowData = null);
        Task<PublishUpdateResult> PatchModVersion(PatchModVersionRequest inputData, int modId, string version, FlowData flowData = null);
        Task<Result> Unpublish(int modId, FlowData flowData = null);
        /// <summary>
        /// Takes both a Stream and an optional byte array body, plus a TransferStatus; the file is
        /// named by a string uuid and a FileType, not by an int mod id.
        /// </summary>
        Task<Result> UploadFile(FileType filetype, string uuid, string absoluteFilePath, TransferStatus transferStatus, System.IO.Stream fileStream, byte[] body = null, FlowData flowData = null);
        Task<Result> DeleteFile(FileType filetype, string uuid, string filePath, FlowData flowData = null);
        /// <summary>
        /// Keyed by a string modGuid rather than an int id; UploadFileToPresignedUrl takes a url
        /// string and a ContentType where UploadFile takes FileType and uuid.
        /// </summary>
        Task<GetPresignedUrlResult> GetPresignedUrl(string modGuid, string fileName, FlowData flowData = null);
        Task<Result> UploadFileToPresignedUrl(string url, string absolutePath, ContentType contentType, TransferStatus transferStatus, System.IO.Stream fileStream, byte[] body = null, FlowData flowData = null);
    }
}
