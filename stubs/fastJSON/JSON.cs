// Stand-in for the fastJSON library, which is not served: only the members VMS calls
// (JSON.ToJSON, JSON.ToObject<T>, JSON.FillObject, JSON.Parameters), handing on to Newtonsoft.Json.
// It keeps the behaviour the callers rely on: enums as names, object members read back as
// Dictionary<string, object>, get-only properties skipped, local dates, bad input throws and
// lists replaced on fill.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public class JSONParameters
    {
        public bool UseExtensions = true;
        public bool UseUTCDateTime = true;
    }

    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        public static string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj, Settings());
        }

        public static T ToObject<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("empty JSON text");
            T result = JsonConvert.DeserializeObject<T>(json, Settings());
            if (result == null)
                throw new JsonSerializationException("JSON text holds no " + typeof(T).Name);
            return result;
        }

        public static object FillObject(object input, string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("empty JSON text");
            JsonConvert.PopulateObject(json, input, Settings());
            return input;
        }

        private static JsonSerializerSettings Settings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new SettableMembersResolver(),
                Converters = { new StringEnumConverter(), new PlainObjectConverter() },
                TypeNameHandling = Parameters.UseExtensions ? TypeNameHandling.Auto : TypeNameHandling.None,
                DateTimeZoneHandling = Parameters.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Local,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
        }

        // Public fields and public properties with a setter, as fastJSON writes them.
        private class SettableMembersResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = base.GetSerializableMembers(objectType);
                members.RemoveAll(m => m is PropertyInfo p && (p.GetSetMethod() == null || p.GetIndexParameters().Length > 0));
                return members;
            }
        }

        // Members typed object come back as Dictionary<string, object> and List<object>.
        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(object);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Plain(JToken.Load(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static object Plain(JToken token)
            {
                switch (token)
                {
                    case JObject obj:
                        var dict = new Dictionary<string, object>();
                        foreach (JProperty p in obj.Properties())
                            dict[p.Name] = Plain(p.Value);
                        return dict;
                    case JArray arr:
                        var list = new List<object>();
                        foreach (JToken t in arr)
                            list.Add(Plain(t));
                        return list;
                    case JValue v:
                        return v.Value;
                    default:
                        return null;
                }
            }
        }
    }
}
