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

    public static class PlayFabSimpleJson
    {
        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json);
        }
    }
}
