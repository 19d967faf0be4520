/*
 * Mutable request data that GenerateRequest turns into a Unity request: headers, optional body
 * bytes, flow data for logging, and a timeout in seconds where 0 selects the transport default.
 * Text bodies are encoded as UTF-8 unless another encoding is passed.
 */
using System.Collections.Generic;
using System.Text;
using PRILALIO.SDK.Contracts.Internal;

namespace PRILALIO.SDK.Network.Models
{
    public class Request
    {
        public List<Header> Headers;
        public byte[] Body;
        public FlowData FlowData;
        public int Timeout;
        
        public Request()
        {
            Headers = new List<Header>();
            Body = null;
            FlowData = null;
            Timeout = 0;
        }
        
        public void SetBody(byte[] body)
        {
            Body = body;
        }

        public void SetBody(string body, Encoding encoding = null)
        {
            SetBody(encoding == null ? Encoding.UTF8.GetBytes(body) : encoding.GetBytes(body));
        }
    }
}
