using Newtonsoft.Json;

namespace Torrino.Shared.Web
{
    /// <summary>
    /// Marks a JSON serializer; JsonSerializer is the static form used throughout.
    /// </summary>
    public interface IJsonSerializer
    {
    }

    /// <summary>
    /// JSON facade over Newtonsoft.Json. The Microsoft date handling writes and reads
    /// "\/Date(...)\/" dates, as the Discover service expects.
    /// </summary>
    public static class JsonSerializer
    {
        private static JsonSerializerSettings Settings(bool useMicrosoftDateHandling)
        {
            return new JsonSerializerSettings
            {
                DateFormatHandling = useMicrosoftDateHandling ? DateFormatHandling.MicrosoftDateFormat : DateFormatHandling.IsoDateFormat
            };
        }

        public static string Serialize(object value)
        {
            return Serialize(value, false);
        }

        public static string Serialize(object value, bool useMicrosoftDateHandling)
        {
            return JsonConvert.SerializeObject(value, Settings(useMicrosoftDateHandling));
        }

        public static T Deserialize<T>(string json)
        {
            return Deserialize<T>(json, false);
        }

        public static T Deserialize<T>(string json, bool useMicrosoftDateHandling)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, Settings(useMicrosoftDateHandling));
        }
    }
}
