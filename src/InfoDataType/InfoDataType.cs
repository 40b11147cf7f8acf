/*
 * Converts a saved info record, made of several boolean flags, a last stage number, thumbnail
 * names and size, and a hint-life value, to and from JSON with Newtonsoft.Json. FromJson parses
 * plain text. FromEncryptJson decrypts the stored bytes before parsing. ToJson writes plain JSON
 * back. All three share Converter.Settings, so reading and writing follow the same rules.
 */
namespace InfoDataType
{
    using System;
    using System.Text;
    using System.Security.Cryptography;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// JsonProperty maps each property to a lowerCamelCase key, and a key missing from the input
    /// leaves its default (false, 0 or null).
    /// </summary>
    public class InfoData
    {
        [JsonProperty("isLaunched")]
        public bool IsLaunched { get; set; }

        [JsonProperty("isShowPrologue")]
        public bool IsShowPrologue { get; set; }

        [JsonProperty("isShowHowToPlay")]
        public bool IsShowHowToPlay { get; set; }

        [JsonProperty("isRated")]
        public bool IsRated { get; set; }

        [JsonProperty("lastStage")]
        public int LastStage { get; set; }

        [JsonProperty("thumbnailName")]
        public ThumbnailName ThumbnailName { get; set; }

        [JsonProperty("hintLife")]
        public long HintLife { get; set; }

        [JsonProperty("thumbnailSize")]
        public ThumbnailSize ThumbnailSize { get; set; }

        public static InfoData FromJson(string json)
        {
            return JsonConvert.DeserializeObject<InfoData>(json, Converter.Settings);
        }

        public static InfoData FromEncryptJson(byte[] json)
        {
            // ASCII decoding turns any byte above 127 into '?' before EncryptUtils.Decrypt
            // receives the text.
            return JsonConvert.DeserializeObject<InfoData>(EncryptUtils.Decrypt(
                      System.Text.Encoding.ASCII.GetString(json))
                  , Converter.Settings);
        }
    }

    public class ThumbnailName
    {
        [JsonProperty("normal")]
        public string Normal { get; set; }

        [JsonProperty("custom")]
        public string Custom { get; set; }
    }

    public class ThumbnailSize
    {
        [JsonProperty("width")]
        public long Width { get; set; }

        [JsonProperty("height")]
        public long Height { get; set; }
    }

    public static class Serialize
    {
        public static string ToJson(this InfoData self)
        {
            return JsonConvert.SerializeObject(self, Converter.Settings);
        }
    }

    internal static class Converter
    {
        /// <summary>
        /// Metadata keys such as $type get no special handling. Date-like strings stay strings, and
        /// the ISO converter reads times without a zone as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal }
            },
        };
    }

}
