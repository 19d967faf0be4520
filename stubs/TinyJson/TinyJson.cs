// Stand-in of TinyJson (not served): the two extension methods that the SDK calls, handing on to Newtonsoft.Json.
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TinyJson
{
    // As TinyJson does, a member's DataMember name and IgnoreDataMember count without a DataContract,
    // and a property with a non-public setter is read back too.
    internal class DataMemberNames : DefaultContractResolver
    {
        internal static readonly DataMemberNames Instance = new DataMemberNames();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var name = member.GetCustomAttribute<DataMemberAttribute>()?.Name;
            if (name != null) property.PropertyName = name;
            if (member.GetCustomAttribute<IgnoreDataMemberAttribute>() != null) property.Ignored = true;
            if (member is PropertyInfo info && info.GetSetMethod(true) != null) property.Writable = true;
            return property;
        }
    }

    public static class JSONWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = DataMemberNames.Instance,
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
            try { return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { ContractResolver = DataMemberNames.Instance }); }
            catch (JsonException e) { throw new System.IndexOutOfRangeException(e.Message, e); }
        }
    }
}
