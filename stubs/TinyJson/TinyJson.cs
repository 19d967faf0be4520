// Stand-in of TinyJson (not served): the two extension methods that the SDK calls, handing on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace TinyJson
{
    public static class JSONWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(this object item) => JsonConvert.SerializeObject(item, Settings);
    }

    public static class JSONParser
    {
        // Broken JSON fails as TinyJson's parser fails on it, with an IndexOutOfRangeException.
        public static T FromJson<T>(this string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try { return JsonConvert.DeserializeObject<T>(json); }
            catch (JsonException e) { throw new System.IndexOutOfRangeException(e.Message, e); }
        }
    }
}
