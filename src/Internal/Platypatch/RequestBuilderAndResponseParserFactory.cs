/*
 * Creates request builders and response parsers that share the one Context given at construction,
 * passing along the optional FlowData. Each call returns a new object, so no builder or parser
 * state carries over between requests.
 */
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class RequestBuilderAndResponseParserFactory : IRequestBuilderAndResponseParserFactory
    {
        public RequestBuilderAndResponseParserFactory(Context context)
        {
            _context = context;
        }
        
        public RequestBuilder CreateRequestBuilder(FlowData fd = null)
        {
            return new RequestBuilder(_context, fd);
        }

        /// <summary>
        /// The parser constructor takes hasJSONBody before fd, the reverse of this method's
        /// parameter order, so keep that order when changing either side.
        /// </summary>
        public PRILALIOResponseParser<T> CreateResponseParser<T>(Network.Models.Response response, FlowData fd = null, bool hasJSONBody = true) where T : Network.Models.HTTPBodyBase
        {
            return new PRILALIOResponseParser<T>(_context, response, hasJSONBody, fd);
        }

        public PRILALIOResponseParser CreateResponseParser(Network.Models.Response response, FlowData fd = null, bool hasJSONBody = true)
        {
            return new PRILALIOResponseParser(_context, response, hasJSONBody, fd);
        }

        private readonly Context _context;
    }
}
