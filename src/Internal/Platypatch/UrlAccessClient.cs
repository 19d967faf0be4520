using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// Quasi-class for getting paths for a repository.
    /// </summary>
    internal class UrlAccessClient
    {
        readonly string _repositoryName;
        readonly TimeSpan _refreshThreshold = TimeSpan.FromMinutes(1);
        readonly IRequestBuilderAndResponseParserFactory _requestBuilderAndResponseParserFactory;
        PatchRepositoryResponse _lastResponse;

        /// <param name="repositoryName">Repository to create signed URLs for</param>
        public UrlAccessClient(string repositoryName, IRequestBuilderAndResponseParserFactory requestBuilderAndResponseParserFactory)
        {
            _repositoryName = repositoryName;
            _requestBuilderAndResponseParserFactory = requestBuilderAndResponseParserFactory;
        }


        /// <summary>
        /// Gets a signed URL path to use when we want to contruct a download path.
        /// </summary>
        public async Task<string> GetUrl(string relativePath, FlowData flowData = null)
        {
            var flowDataWrapper = new FlowData(flowData);
            if (NeedsRefresh(flowDataWrapper))
            {
                await RefreshAccess(flowDataWrapper).ConfigureAwait(false);
            }

            return _lastResponse.Prepend.EndsWith("/")
                ? _lastResponse.Prepend + relativePath + _lastResponse.Append
                : _lastResponse.Prepend + "/" + relativePath + _lastResponse.Append;
        }


        /// <summary>
        /// Cheks if we need to refresh the URL based on the TTL reply from the patching API.
        /// We refresh a minute before our TTL runs out.
        /// </summary>
        bool NeedsRefresh(FlowData flowData = null)
        {
            var _ = new FlowData(flowData);
            if (_lastResponse == null)
                return true;

            var startingTime = Convert.ToInt64(_lastResponse.Ttl);
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(startingTime);

            return DateTime.UtcNow >= (dateTime - _refreshThreshold);
        }


        /// <summary>
        /// Request new signed URLs for the repository.
        /// </summary>
        async Task RefreshAccess(FlowData flowData = null)
        {
            var flowDataWrapper = new FlowData(flowData);
            Network.Models.Response response = await _requestBuilderAndResponseParserFactory.CreateRequestBuilder(null)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("patch/repo/" + _repositoryName + "/")
                .SetAuthHeader()
                .Send(null).ConfigureAwait(false);

            var parser = _requestBuilderAndResponseParserFactory.CreateResponseParser<PatchRepositoryResponse>(response, flowDataWrapper, true);

            Result result = parser.GetResultObject();

            if (!result.Success)
            {
                throw new Contracts.Exceptions.ExceptionWithSubCategory(result.Error.SubCategory, $"Exception while trying to refresh access to signed URL, category: {result.Error.Category} | sub-category: {result.Error.SubCategory} | error: {result.Error.Details}");
            }

            _lastResponse = parser.GetResponse();
        }
    }
}
