/*
 * Result of a call: headers, body bytes and status code, which start as an empty dictionary, a
 * one-byte array and -1. CreateErrorResponse builds one from an error text encoded as UTF-8, using
 * 418 when no status code is given.
 */
using System.Collections.Generic;
using System.Text;

namespace PRILALIO.SDK.Network.Models
{
    public class Response
    {
        public Dictionary<string, string> Headers;
        public byte[] Body;
        public int StatusCode;

        public Response()
        {
            this.Headers = new Dictionary<string, string>();
            this.Body = new byte[1];
            this.StatusCode = -1;
        }

        public static Response CreateErrorResponse(string errorBody, int? statusCode = null)
        {
            var response = new Response();
            response.StatusCode = statusCode ?? 418;
            response.Headers = new Dictionary<string, string>();
            response.Body = Encoding.UTF8.GetBytes(errorBody);
            return response;
        }
    }
}
