// Stand-in for PlayFab.Json: JsonObject/JsonArray (the shapes cloud script results arrive in) and
// PlayFabSimpleJson, here on Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return PlayFabSimpleJson.SerializeObject(this);
        }
    }

    public class JsonArray : List<object>
    {
        public override string ToString()
        {
            return PlayFabSimpleJson.SerializeObject(this);
        }
    }

    public static class PlayFabSimpleJson
    {
        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json);
        }

        // Objects become JsonObject, arrays JsonArray, numbers long or double, the rest their plain values.
        public static object DeserializeObject(string json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            JToken token = JsonConvert.DeserializeObject<JToken>(json, settings);
            return FromToken(token);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        internal static object FromToken(JToken token)
        {
            if (token == null)
            {
                return null;
            }
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = FromToken(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    JsonArray array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    JValue value = token as JValue;
                    return value != null ? System.Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) : token.ToString();
            }
        }
    }
}
