// Stand-in for the fastJSON library, which is not served: only the members VMS calls
// (JSON.ToJSON, JSON.ToObject<T>, JSON.FillObject, JSON.Parameters), handing on to Newtonsoft.Json.
// It keeps the behaviour the callers rely on: enums as names, object members read back as
// Dictionary<string, object>, get-only properties and delegate-typed members skipped, bad input
// throws and lists replaced on fill. An object met again in the same call is written as a
// reference to the first ("$ref" to its "$id") and read back as that same instance, whatever the
// Parameters (lists and values are written in full). Dates are written in UTC with a "Z" under
// UseUTCDateTime, else as local time with no zone; a date marked with a zone is read back as local
// time and an unmarked one as written, so a local date reads back the same under either setting.
using System;
using System.Collections.Generic;
using System.Globalization;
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
                Converters = { new StringEnumConverter(), new PlainObjectConverter(), new LocalDateConverter() },
                TypeNameHandling = Parameters.UseExtensions ? TypeNameHandling.Auto : TypeNameHandling.None,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
        }

        // Public fields and public properties with a setter, as fastJSON writes them, but none
        // whose type is a delegate.
        private class SettableMembersResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = base.GetSerializableMembers(objectType);
                members.RemoveAll(m => m is PropertyInfo p && (p.GetSetMethod() == null || p.GetIndexParameters().Length > 0));
                members.RemoveAll(m => typeof(Delegate).IsAssignableFrom(m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType));
                return members;
            }
        }

        // DateTime and DateTime? as fastJSON writes and reads them (see the top). MinValue and
        // MaxValue are left as they are, so an unset date stays unset.
        private class LocalDateConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                DateTime date = (DateTime)value;
                if (date == DateTime.MinValue || date == DateTime.MaxValue)
                    date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
                else if (Parameters.UseUTCDateTime)
                    date = date.ToUniversalTime();
                else
                    date = DateTime.SpecifyKind(date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date, DateTimeKind.Unspecified);
                writer.WriteValue(date);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null && objectType == typeof(DateTime?))
                    return null;
                DateTime date = reader.TokenType == JsonToken.Date ? (DateTime)reader.Value
                    : DateTime.Parse((string)reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (date.Kind == DateTimeKind.Utc && date != DateTime.MinValue && date != DateTime.MaxValue)
                    date = date.ToLocalTime();
                return DateTime.SpecifyKind(date, DateTimeKind.Local);
            }
        }

        // Members typed object come back as Dictionary<string, object> and List<object>; a
        // reference comes back as the instance it names.
        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(object);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Plain(JToken.Load(reader), serializer);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static object Plain(JToken token, JsonSerializer serializer)
            {
                switch (token)
                {
                    case JObject obj:
                        if (obj["$ref"] is JValue reference)
                            return serializer.ReferenceResolver.ResolveReference(serializer, (string)reference);
                        var dict = new Dictionary<string, object>();
                        if (obj["$id"] is JValue id)
                            serializer.ReferenceResolver.AddReference(serializer, (string)id, dict);
                        foreach (JProperty p in obj.Properties())
                            dict[p.Name] = Plain(p.Value, serializer);
                        // The id is the reference's, not a value: kept, it would be written again
                        // beside the next save's own id and read back in its place.
                        dict.Remove("$id");
                        return dict;
                    case JArray arr:
                        var list = new List<object>();
                        foreach (JToken t in arr)
                            list.Add(Plain(t, serializer));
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
