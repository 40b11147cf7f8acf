/*
 * Describes the game data JSON and converts it both ways with Newtonsoft.Json. FromJson and the
 * ToJson extension share Converter.Settings, so a file written by ToJson reads back under the same
 * rules, enums included.
 */
namespace GameDataType
{
    using System.Collections.Generic;

    using ColoringLuna.Config;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// The game data file: settings, each game's artwork and saved colours, and the thumbnails.
    /// </summary>
    public class GameData
    {
        [JsonProperty("settings")]
        public Settings Settings { get; set; }

        [JsonProperty("games")]
        public Game[] Games { get; set; }

        [JsonProperty("thumbnailName")]
        public ThumbnailName ThumbnailName { get; set; }

        [JsonProperty("thumbnailSize")]
        public ThumbnailSize ThumbnailSize { get; set; }

        [JsonProperty("isLoadCloudData")]
        public bool IsLoadCloudData { get; set; }

        /// <summary>
        /// Written and read as the enum's name, e.g. "Custom", because of the StringEnumConverter
        /// in Converter.Settings.
        /// </summary>
        [JsonProperty("lastMode")]
        public GameMode LastMode { get; set; }

        public static GameData FromJson(string json)
        {
            // Malformed JSON throws a JsonException, and the text null yields a null GameData
            // instead of an object.
            return JsonConvert.DeserializeObject<GameData>(json, Converter.Settings);
        }
    }

    public class Settings
    {
        [JsonProperty("sound")]
        public bool Sound { get; set; }

        /// <summary>
        /// Track name (bgm1 to bgm3) to on or off.
        /// </summary>
        [JsonProperty("bgm")]
        public Dictionary<string, bool> Bgm { get; set; }

        [JsonProperty("selectedBgm")]
        public string SelectedBgm { get; set; }

        /// <summary>
        /// Null when never stored.
        /// </summary>
        [JsonProperty("vibrator")]
        public bool? Vibrator { get; set; }
    }

    public class Game
    {
        [JsonProperty("asset")]
        public Asset Asset { get; set; }

        /// <summary>
        /// Mode ("coloring" or "custom") to the saved colours: layer id to fill colour.
        /// </summary>
        [JsonProperty("layers")]
        public Dictionary<string, Dictionary<string, string>> Layers { get; set; }
    }

    public class Asset
    {
        [JsonProperty("coloring")]
        public AssetFile Coloring { get; set; }
    }

    public class AssetFile
    {
        /// <summary>
        /// The SVG resource's path under Resources, without extension.
        /// </summary>
        [JsonProperty("file")]
        public string File { get; set; }
    }

    /// <summary>
    /// File name stems of the thumbnails. StageCanvasController prefixes the mode folder and
    /// appends _index.png, e.g. game 0 in coloring mode reads coloring/STEM_0.png.
    /// </summary>
    public class ThumbnailName
    {
        [JsonProperty("coloring")]
        public string Coloring { get; set; }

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
        public static string ToJson(this GameData self)
        {
            return JsonConvert.SerializeObject(self, Converter.Settings);
        }
    }

    internal static class Converter
    {
        /// <summary>
        /// Properties such as $type or $id get no special meaning, and strings that look like dates
        /// stay strings instead of being parsed as dates.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new StringEnumConverter()
            },
        };
    }
}
