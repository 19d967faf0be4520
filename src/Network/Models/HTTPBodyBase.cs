/*
 * Plain settable properties for a common service response body: request id, result, error code and
 * messages, plus a nested error with category, sub category, detail and untyped data.
 */
namespace PRILALIO.SDK.Network.Models
{
    public class HTTPBodyBase
    {
        public string requestId { get; set; }
        public string result { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public string details { get; set; }
        public string message { get; set; }
        public HTTPBodyBaseError error { get; set; }

    }

    public class HTTPBodyBaseError
    {
        public string category { get; set; }
        public string subCategory { get; set; }
        public string detail { get; set; }
        public object data { get; set; }

    }
}
