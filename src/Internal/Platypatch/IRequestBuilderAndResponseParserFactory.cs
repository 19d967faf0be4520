/*
 * Makes the request builders and response parsers that the Platypatch repository clients use.
 */
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IRequestBuilderAndResponseParserFactory
    {
        RequestBuilder CreateRequestBuilder(FlowData fd = null);
        PRILALIOResponseParser<T> CreateResponseParser<T>(Network.Models.Response response, FlowData fd = null, bool hasJSONBody = true) where T : Network.Models.HTTPBodyBase;
        PRILALIOResponseParser CreateResponseParser(Network.Models.Response response, FlowData fd = null, bool hasJSONBody = true);
    }
}
