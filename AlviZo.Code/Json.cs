using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlviZo.Code
{
    public static class Json
    {
        /// <summary>the JSON text as an object; empty text gives an empty object</summary>
        public static JObject ToJObject(this string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
