using ColoringLuna.Config;
using UnityEngine;

/// <summary>
/// State the game's scenes share.
/// </summary>
public static class AppContext
{
    /// <summary>
    /// The artwork's width in pixels.
    /// </summary>
    public const int SVG_SIZE = 512;
    /// <summary>
    /// The game data's file name under Application.persistentDataPath.
    /// </summary>
    public static string gameDataPath = "gamedata.json";
    public static bool isShowSettings;
    public static bool isSandbox;
    public static GameMode gameMode = GameMode.Coloring;
    public static string currentScene;
    /// <summary>
    /// The rendered thumbnails, one a game; null until a view makes it.
    /// </summary>
    public static Texture2D[] thumbnails;
}

namespace ColoringLuna.Config
{
    public enum GameMode
    {
        Coloring,
        Custom
    }
}
