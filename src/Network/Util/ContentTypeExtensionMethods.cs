/*
 * Maps ContentType values to MIME strings and back through one static table.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Network.Util
{
    public static class ContentTypeExtensionMethods
    {
        private static Dictionary<ContentType, string> ContentTypeStrings = new Dictionary<ContentType, string>() {
            { ContentType.Text, "text/plain"},
            { ContentType.HTML, "text/html"},
            { ContentType.JPEG, "image/jpeg"},
            { ContentType.PNG, "image/png"},
            { ContentType.MPEG, "audio/mpeg"},
            { ContentType.OGG, "audio/ogg"},
            { ContentType.Audio, "audio/*"},
            { ContentType.MP4, "video/mp4"},
            { ContentType.Application, "application/*"},
            { ContentType.JSON, "application/json"},
            { ContentType.Javascript, "application/javascript"},
            { ContentType.ECMAScript, "application/ecmascript"},
            { ContentType.OctetStream, "application/octet-stream"},
            { ContentType.Zip, "application/zip"},
            { ContentType.Undefined, ""}
        };

        /// <summary>
        /// Values missing from the table map to an empty string, the same result as Undefined.
        /// </summary>
        public static string ToContentTypeString(this ContentType type)
        {
            if (ContentTypeStrings.ContainsKey(type))
            {
                return ContentTypeStrings[type];
            }
            return "";
        }

        public static ContentType GetContentTypeEnum(string type)
        {
            foreach (KeyValuePair<ContentType, string> entry in ContentTypeStrings)
            {
                if (type == entry.Value)
                {
                    return entry.Key;
                }
            }
            return ContentType.Undefined;
        }
    }
}
