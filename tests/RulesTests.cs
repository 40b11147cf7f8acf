/*
 * Exercises three helpers through their real results. InitLayers copies a game's stored layer
 * colours into a renderer for one mode and game index. ResizeTexture scales at half size with the
 * bilinear filter. LoadGameData and WriteJsonData read and write the game-data file. The game-data
 * tests first point Application.persistentDataPath at a new temporary folder, so the static
 * GameHelper.gameData is rebuilt from the default data and not from an earlier test's file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ColoringLuna;
using GameDataType;
using SVGImporter;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the settings panel rests on.
/// </summary>
public class RulesTests
{
    [Fact]
    public void InitLayersPutsTheGamesSavedColoursAndResetsTheRest()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N"));
        GameHelper.LoadGameData();
        // Only game 0 in coloring mode holds a colour, so the other calls show what InitLayers
        // does when nothing is stored.
        GameHelper.gameData.Games[0].Layers["coloring"] = new Dictionary<string, string> { { "layer1", "#FF0000" } };
        var renderer = new SVGRenderer();

        SVGHelper.InitLayers(renderer, "coloring", 0);
        Assert.Equal("#FF0000", renderer.layerColors["layer1"]);
        SVGHelper.InitLayers(renderer, "custom", 0);
        Assert.Empty(renderer.layerColors);
        // Filling the colours first and then initialising game 1 shows that the earlier colours
        // are cleared, not kept.
        SVGHelper.InitLayers(renderer, "coloring", 0);
        SVGHelper.InitLayers(renderer, "coloring", 1);
        Assert.Empty(renderer.layerColors);
    }

    [Fact]
    public void ResizeTextureScalesTheSizeAndSamplesBilinearly()
    {
        var source = new Texture2D(4, 2);
        float[] row = { 0f, 0.2f, 0.6f, 1f };
        // Both rows hold red values 0, 0.2, 0.6 and 1. At scale 0.5 the 4x2 texture becomes 2x1,
        // and the expected reds are the means of each pair: (0+0.2)/2 = 0.1 and (0.6+1)/2 = 0.8.
        source.SetPixels(Array.ConvertAll(new[] { 0, 1, 2, 3, 0, 1, 2, 3 }, i => new Color(row[i], 0, 0, 1)));

        Texture2D result = TextureUtils.ResizeTexture(source, TextureUtils.ImageFilterMode.Biliner, 0.5f);

        Assert.Equal(2, result.width);
        Assert.Equal(1, result.height);
        // The last argument compares to 4 decimal places, so float rounding in the filter does not
        // fail the test.
        Assert.Equal(0.1f, result.GetPixels()[0].r, 4);
        Assert.Equal(0.8f, result.GetPixels()[1].r, 4);
    }

    [Fact]
    public void LoadGameDataReadsTheDefaultUntilTheFileExistsAndTheFileKeepsItsKeys()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N"));
        GameHelper.LoadGameData();
        // With no file in the folder the default data applies: two games, sound on, and Vibrator
        // never set, so null.
        Assert.Equal(2, GameHelper.gameData.Games.Length);
        Assert.True(GameHelper.gameData.Settings.Sound);
        Assert.Null(GameHelper.gameData.Settings.Vibrator);

        // Vibrator is set before serialising, so the written file carries false and the reload
        // shows that a null setting survives once stored.
        GameHelper.gameData.Settings.Vibrator = false;
        string json = GameHelper.gameData.ToJson();
        Assert.Contains("\"selectedBgm\":\"bgm1\"", json);
        Assert.Contains("\"lastMode\":\"Coloring\"", json);
        // The file is written with sound switched off by editing the text. Reading false back
        // proves the file now wins over the default.
        GameHelper.WriteJsonData(Path.Combine(Application.persistentDataPath, AppContext.gameDataPath), json.Replace("\"sound\":true", "\"sound\":false"));
        GameHelper.LoadGameData();
        Assert.False(GameHelper.gameData.Settings.Sound);
        Assert.False(GameHelper.gameData.Settings.Vibrator);
    }
}
