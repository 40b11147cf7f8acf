/*
 * Drives the settings panel end to end through Host, which is fed text commands such as click,
 * wait, network and signin. The tests then check scene objects found by name, the files in a
 * per-test temporary folder, and the console text. The constructor redirects Console so the
 * messages shown to the player can be compared, starts a Host with network and sign-in on, and
 * records each SettingsEvent state raised. The tests cover the open and close animation, the
 * sound, track and vibration toggles, the row links, and saving and loading through the
 * saved-games file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColoringLuna;
using ColoringLuna.Config;
using ColoringLuna.Event;
using GameDataType;
using GooglePlayGames;
using pEventBus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The settings panel and its rows, run through the host's scene and frame loop.
/// </summary>
public class SettingsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder and sees
    /// no other test's saved files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "settings-tests", Guid.NewGuid().ToString("N"));
    private readonly StringWriter _toasts = new StringWriter();
    private readonly List<SettingsEvent.State> _events = new List<SettingsEvent.State>();
    private Host _host;

    public SettingsTests()
    {
        Console.SetOut(_toasts);
        _host = new Host(_dir);
        _host.Run("network on");
        _host.Run("signin on");
        // Events raised before this line, such as any from Host's set-up commands, are not
        // recorded.
        EventBus<SettingsEvent>.Register(e => _events.Add(e.state));
    }

    private string DataFile => Path.Combine(_dir, "gamedata.json");
    /// <summary>
    /// This is where a save is expected to land and where a load reads the cloud copy from.
    /// </summary>
    private string CloudFile => Path.Combine(_dir, "saved-games", "gamedata.json");

    private void Run(params string[] commands)
    {
        Array.ForEach(commands, _host.Run);
    }

    private static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    private static bool Shown(string canvas)
    {
        return Find<Canvas>(canvas).enabled;
    }

    private static float X(string row)
    {
        return GameObject.Find(row).transform.localPosition.x;
    }

    private static string Music()
    {
        AudioSource source = Find<AudioSource>("SoundController");
        // Null means no music is playing; otherwise this is the name of the playing clip.
        return source.isPlaying ? source.clip.name : null;
    }

    private GameData Data()
    {
        return GameData.FromJson(File.ReadAllText(DataFile));
    }

    [Fact]
    public void PanelOpensAnimatedClosesInReverseOrderAndReopensForward()
    {
        // A wait of 1.2 seconds lets the whole opening animation finish before the open-state
        // checks.
        Run("click settings_gear", "wait 1.2");
        Assert.True(AppContext.isShowSettings);
        Assert.True(Shown("SettingsCanvas"));
        Assert.False(Find<CanvasGroup>("StageCanvas").interactable);
        Assert.True(Find<Toggle>("sound").isOn);
        Assert.True(Find<Toggle>("bgm1").isOn);
        Assert.Equal(1f, Find<Image>("settings_bg").color.a);
        Assert.Equal(-1750f, Find<RectTransform>("btn_settings_line").offsetMin.y);
        Assert.Equal(360f, GameObject.Find("settings_gear").transform.localEulerAngles.z);
        // The open x positions of every row in Host.Rows, in order, after the slide-in.
        Assert.Equal(new float[] { 248, 200, 285, 285, 285, 200, 240, 200, 285, 200, 285, 200, 205, 200, 265, 200, 285 },
            Host.Rows.Select(X));

        Run("click btn_settings_close", "wait 0.5");
        // Half a second into closing, the last row has left its open spot while the first has not,
        // so rows leave in reverse order.
        Assert.True(X("txt_epilogue") < 285);
        Assert.Equal(248f, X("txt_sound"));
        Assert.True(Shown("SettingsCanvas"));
        Run("wait 1");
        Assert.False(AppContext.isShowSettings);
        Assert.False(Shown("SettingsCanvas"));
        Assert.True(Find<CanvasGroup>("StageCanvas").interactable);
        // One open and one full close raise exactly one Show and one Close.
        Assert.Equal(new[] { SettingsEvent.State.Show, SettingsEvent.State.Close }, _events);
        // The closed positions are off to the left, each row at its own value.
        Assert.Equal(new float[] { -1000, -1140, -960, -960, -960, -1140, -1025, -1140, -960, -1140, -960, -1140, -1050, -1140, -980, -1140, -960 },
            Host.Rows.Select(X));

        // After a full close, opening through SettingsButton brings every row and the line back to
        // their open positions.
        Run("click SettingsButton", "wait 1.2");
        Assert.True(Shown("SettingsCanvas"));
        Assert.Equal(248f, X("txt_sound"));
        Assert.Equal(285f, X("txt_epilogue"));
        Assert.Equal(-1750f, Find<RectTransform>("btn_settings_line").offsetMin.y);
    }

    [Fact]
    public void PanelHidesOnlyAfterAFullCloseAndSlidesOutOnlyRowsThatSlidIn()
    {
        // Reopening only 0.3 seconds into a close means the panel never hid: two Show events are
        // recorded and no Close.
        Run("click settings_gear", "wait 1.2", "click btn_settings_close", "wait 0.3", "click settings_gear", "wait 1.2");
        Assert.True(Shown("SettingsCanvas"));
        Assert.Equal(new[] { SettingsEvent.State.Show, SettingsEvent.State.Show }, _events);
        Assert.Equal(248f, X("txt_sound"));

        // A new Host over the same folder restarts the scene. Closing 0.03 seconds after opening
        // leaves every row at -1000, not at the varied positions of a full close.
        _host = new Host(_dir);
        Run("click settings_gear", "wait 0.03", "click btn_settings_close", "wait 1.5");
        Assert.False(Shown("SettingsCanvas"));
        Assert.All(Host.Rows, row => Assert.Equal(-1000f, X(row)));
    }

    [Fact]
    public void SoundToggleSavesAndStopsOrRestartsTheMusic()
    {
        Run("click settings_gear", "wait 0.1");
        // Opening the panel writes nothing; the data file appears only when a toggle changes.
        Assert.False(File.Exists(DataFile));
        Assert.Equal("bgm1", Music());

        // Each click saves the file at once and switches the music off or back on to bgm1.
        Run("click sound");
        Assert.False(Data().Settings.Sound);
        Assert.Null(Music());
        Run("click sound");
        Assert.True(Data().Settings.Sound);
        Assert.Equal("bgm1", Music());
    }

    [Fact]
    public void TrackTogglesSaveAndTheMusicFollows()
    {
        Run("click settings_gear", "wait 0.1", "click bgm2");
        Assert.True(Data().Settings.Bgm["bgm2"]);
        Assert.Equal("bgm2", Data().Settings.SelectedBgm);
        Assert.Equal("bgm2", Music());

        // Turning bgm2 off keeps it as SelectedBgm in the file, while the music falls back to
        // bgm1.
        Run("click bgm2");
        Assert.False(Data().Settings.Bgm["bgm2"]);
        Assert.Equal("bgm2", Data().Settings.SelectedBgm);
        Assert.Equal("bgm1", Music());
    }

    [Fact]
    public void VibrationNeverStoredShowsOffAndIsSaved()
    {
        Run("click settings_gear", "wait 0.1");
        // A vibration setting that was never stored (null in the default data) shows as off.
        Assert.False(Find<Toggle>("toggle_vibration").isOn);
        Run("click toggle_vibration");
        Assert.True(Data().Settings.Vibrator);

        // A fresh Host over the same folder reads the saved true back into the toggle.
        _host = new Host(_dir);
        Run("click settings_gear", "wait 0.1");
        Assert.True(Find<Toggle>("toggle_vibration").isOn);
    }

    [Theory]
    [InlineData("txt_how_to", "HowToPlayCanvas")]
    [InlineData("txt_prologue", "PrologueCanvas")]
    [InlineData("txt_epilogue", "EpilogueCanvas")]
    public void RowShowsItsCanvas(string row, string canvas)
    {
        // A row works without opening the panel first.
        Run("click " + row);
        Assert.True(Shown(canvas));
    }

    [Fact]
    public void SaveWritesTheGameDataToTheSavedGameBehindTheCurtain()
    {
        Run("click txt_data_save");
        // The curtain covers the screen during the save and is gone within 0.2 seconds.
        Assert.True(Shown("Curtain"));
        Run("wait 0.2");
        Assert.False(Shown("Curtain"));
        // The cloud file holds exactly the JSON of the game data in memory.
        Assert.Equal(GameHelper.gameData.ToJson(), File.ReadAllText(CloudFile));
        Assert.Equal("Saved.", _toasts.ToString().Trim());
    }

    [Fact]
    public void SaveStopsWithoutNetworkSignInOrAWrite()
    {
        Run("network off", "click txt_data_save", "wait 0.2");
        Assert.False(Shown("Curtain"));
        Run("network on", "signin off", "click txt_data_save", "wait 0.2");
        Assert.False(Shown("Curtain"));
        Assert.False(File.Exists(CloudFile));
        // A plain file placed where the saved-games folder should be makes the write fail, which
        // gives the third message.
        File.WriteAllText(Path.GetDirectoryName(CloudFile), "");
        Run("signin on", "click txt_data_save", "wait 0.2");
        Assert.Equal(new[] { "Please check the network status.", "Please try again.", "Please try again." },
            _toasts.ToString().Trim().Split(Environment.NewLine));
    }

    /// <summary>
    /// Writes a cloud copy that differs from the local data in LastMode and Sound, so a load can be
    /// told apart by those two values.
    /// </summary>
    private void SaveCloudCopy()
    {
        GameData cloud = GameData.FromJson(GameHelper.gameData.ToJson());
        cloud.LastMode = GameMode.Custom;
        cloud.Settings.Sound = false;
        Directory.CreateDirectory(Path.GetDirectoryName(CloudFile));
        File.WriteAllText(CloudFile, cloud.ToJson());
    }

    /// <summary>
    /// These are the checks after a successful load. The sync canvas has hidden at full progress,
    /// and the stage and app are both in Custom mode. Each of the four thumbnail PNGs is 128 wide,
    /// and so is every stage image. The given canvas shows AppContext.thumbnails in order, none of
    /// them null. No temporary renderer clone is left in the scene.
    /// </summary>
    private void AssertLoaded(string viewCanvas)
    {
        Assert.False(Shown("SyncCanvas"));
        Assert.Equal(1f, Find<SyncAlert>("SyncCanvas").progress);
        Assert.Equal(GameMode.Custom, Find<StageCanvasController>("StageCanvas").stageMode);
        Assert.Equal(GameMode.Custom, AppContext.gameMode);
        var png = new Texture2D(1, 1);
        // Expands to coloring/coloring_thumb_0, coloring/coloring_thumb_1, custom/custom_thumb_0
        // and custom/custom_thumb_1.
        foreach (string file in new[] { "coloring/coloring_thumb_", "custom/custom_thumb_" }.SelectMany(f => new[] { f + 0, f + 1 }))
        {
            ImageConversion.LoadImage(png, File.ReadAllBytes(Path.Combine(_dir, file + ".png")));
            Assert.Equal(128, png.width);
        }

        Assert.All(GameObject.Find("StageContent").GetComponentsInChildren<RawImage>(), image => Assert.Equal(128, ((Texture2D)image.texture).width));
        RawImage[] view = GameObject.Find(viewCanvas).GetComponentsInChildren<RawImage>();
        Assert.Equal(AppContext.thumbnails, view.Select(image => image.texture));
        Assert.All(AppContext.thumbnails, Assert.NotNull);
        Assert.Null(GameObject.Find("TmpSVGRenderer(Clone)"));
    }

    [Fact]
    public void LoadWritesTheCloudCopyRendersThumbnailsAndWarnsTheSecondTime()
    {
        SaveCloudCopy();
        Run("click txt_data_load");
        Assert.True(Shown("SyncCanvas"));
        Run("wait 1");
        AssertLoaded("SelectUICanvas");
        // The local file now holds the cloud's Sound false and marks that cloud data was loaded.
        Assert.True(Data().IsLoadCloudData);
        Assert.False(Data().Settings.Sound);
        Assert.Equal("Data has been loaded.", _toasts.ToString().Trim());

        Run("click txt_data_load", "wait 1");
        // The warning for the second load is the second console line; StartsWith lets more text
        // follow it.
        Assert.StartsWith("Data has already been loaded from the server.", _toasts.ToString().Split(Environment.NewLine)[1]);
    }

    [Fact]
    public void LoadStopsWithoutNetworkSavedDataOrARead()
    {
        // The first load fails on the network check and the second finds no cloud copy. Once a
        // copy exists, turning sign-in off gives the network message again.
        Run("network off", "click txt_data_load", "wait 0.2", "network on", "click txt_data_load", "wait 0.2");
        SaveCloudCopy();
        Run("signin off", "click txt_data_load", "wait 0.2");
        Assert.False(Shown("SyncCanvas"));
        // None of the failed loads wrote the local data file.
        Assert.False(File.Exists(DataFile));
        Assert.Equal(new[] { "Please check the network status.", "There is no saved data.", "Please check the network status." },
            _toasts.ToString().Trim().Split(Environment.NewLine));
    }

    [Fact]
    public void SandboxLoadReloadsTheLocalDataOnly()
    {
        GameData local = GameHelper.gameData;
        local.LastMode = GameMode.Custom;
        File.WriteAllText(DataFile, local.ToJson());
        // A Host built with both extra flags reloads the local file. The view checked is UICanvas
        // rather than SelectUICanvas, and IsLoadCloudData stays false.
        _host = new Host(_dir, true, true);
        Run("click txt_data_load", "wait 1");
        AssertLoaded("UICanvas");
        Assert.False(Data().IsLoadCloudData);
        Assert.Equal("Data has been loaded.", _toasts.ToString().Trim());
    }
}
