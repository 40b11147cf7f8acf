/*
 * Builds a headless scene for the settings panel and drives it from text commands. The constructor
 * resets the frame loop, points the data folder and the saved-games folder at dataPath, and
 * creates every named object the scripts reach with GameObject.Find: the view list, the stage
 * list, sound, the header button, the six canvases, the panel rows and the toggles. It then runs
 * one frame. Run parses one command a line: clicks go straight to an object's
 * IPointerClickHandler, waits advance the frame loop in 1/60-second steps, and network and signin
 * flip static flags. Show prints the resulting state, including the files written under the data
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using ColoringLuna;
using ColoringLuna.Config;
using GooglePlayGames;
using InfoDataType;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the settings panel: builds the scene of the launch view (or the select
/// view) with the objects the scripts find by name, runs frames and delivers clicks.
/// </summary>
public class Host
{
    /// <summary>
    /// The fixed frame step; wait turns seconds into a whole number of these frames, so 0.5 s runs
    /// 30 frames.
    /// </summary>
    private const float Frame = 1f / 60;

    /// <summary>
    /// The settings rows in the order SettingsButton's tweens index them.
    /// </summary>
    public static readonly string[] Rows =
    {
        "txt_sound", "horizontal1", "txt_bgm1", "txt_bgm2", "txt_bgm3", "horizontal2", "txt_vibration", "horizontal3",
        "txt_data_save", "horizontal4", "txt_data_load", "horizontal5", "txt_how_to", "horizontal6", "txt_prologue",
        "horizontal7", "txt_epilogue"
    };

    /// <summary>
    /// Each is created disabled, in this order, and Show prints the enabled ones in the same order.
    /// </summary>
    private static readonly string[] Canvases =
    {
        "SettingsCanvas", "Curtain", "SyncCanvas", "HowToPlayCanvas", "PrologueCanvas", "EpilogueCanvas"
    };

    private static readonly string[] Toggles = { "sound", "bgm1", "bgm2", "bgm3", "toggle_vibration" };

    public Host(string dataPath, bool selectView = false, bool sandbox = false)
    {
        PlayerLoop.Reset();
        // The paths and static flags are set before the first frame, since the view controller's
        // startup loads game data from persistentDataPath.
        Application.persistentDataPath = dataPath;
        // The saved-game client in stubs writes its files here, so cloud saves land beside the
        // local data.
        PlayGamesPlatform.savedGamesFolder = Path.Combine(dataPath, "saved-games");
        AppContext.isSandbox = sandbox;
        AppContext.gameMode = GameMode.Coloring;
        // The count comes from the default GameData resource, not from a saved file, so one image
        // pair is made for each game listed there.
        int games = GameDataType.GameData.FromJson(Resources.Load<TextAsset>("GameData").text).Games.Length;

        GameObject view = Make(selectView ? "UICanvas" : "SelectUICanvas", null);
        if (selectView)
        {
            view.AddComponent<SelectViewController>();
        }
        else
        {
            view.AddComponent<LaunchSelectViewController>();
        }

        // StageCanvas needs a CanvasGroup because Show reports its interactable flag as the
        // stage's input state.
        GameObject stage = Make("StageCanvas", null);
        stage.AddComponent<CanvasGroup>();
        stage.AddComponent<StageCanvasController>();
        GameObject content = Make("StageContent", stage.transform);
        for (int i = 0; i < games; i++)
        {
            // Children are made in game order, so index i among the RawImages matches game i. View
            // images start without a texture, while each stage image gets a 1x1 Texture2D because
            // SetGameStage casts the texture and loads the PNG into it.
            Make("view_game" + i, view.transform).AddComponent<RawImage>();
            Make("stage_game" + i, content.transform).AddComponent<RawImage>().texture = new Texture2D(1, 1);
        }

        GameObject sound = Make("SoundController", null);
        sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundController>();
        Make("StageModeButtonHandler", null).AddComponent<StageModeButtonHandler>();
        Make("SettingsButton", Make("Header", null).transform).AddComponent<SettingsButton>();
        Make("settings_gear", null).AddComponent<Button>();

        foreach (string name in Canvases)
        {
            // Every canvas starts hidden; only a script's Show turns one on.
            Make(name, null).AddComponent<Canvas>().enabled = false;
        }

        Transform panel = GameObject.Find("SettingsCanvas").transform;
        GameObject.Find("SyncCanvas").AddComponent<SyncAlert>();
        GameObject.Find("HowToPlayCanvas").AddComponent<HowToPlay>();
        // The prologue canvas also gets an Epilogue component, so both story canvases are shown
        // the same way.
        GameObject.Find("PrologueCanvas").AddComponent<Epilogue>();
        GameObject.Find("EpilogueCanvas").AddComponent<Epilogue>();
        // The background starts fully transparent; Show prints its alpha so a fade can be
        // followed.
        Make("settings_bg", panel).AddComponent<Image>().color.a = 0;
        Make("btn_settings_line", panel);
        GameObject close = Make("btn_settings_close", panel);
        close.AddComponent<Button>();
        close.transform.localScale = new Vector3(0, 0, 0);
        for (int i = 0; i < Rows.Length; i++)
        {
            GameObject row = Make(Rows[i], panel);
            // Each row starts off to the left at x -1000, 100 units below the row before it. For
            // example txt_bgm2, index 3, sits at (-1000, -300). Show prints each row's x, so a
            // slide-in shows up as x changing.
            row.transform.localPosition = new Vector3(-1000, -100 * i, 0);
            // Only the five action rows get a Button; the toggle labels and the horizontal
            // separators stay plain objects.
            if (new[] { "txt_data_save", "txt_data_load", "txt_how_to", "txt_prologue", "txt_epilogue" }.Contains(Rows[i]))
            {
                row.AddComponent<Button>();
            }
        }

        foreach (string name in Toggles)
        {
            Make(name, panel).AddComponent<Toggle>();
        }

        // One frame runs before any command is read, so the first command sees the scene after
        // that frame.
        PlayerLoop.RunFrame(Frame);
    }

    /// <summary>
    /// Names are what link the objects: the scripts and Show reach them with GameObject.Find, so
    /// renaming one breaks those lookups. A null parent leaves the object at the root.
    /// </summary>
    private static GameObject Make(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// Runs one command: click NAME, wait SECONDS, network on|off, signin on|off, show, record PATH.
    /// </summary>
    public void Run(string line)
    {
        // Splitting into at most two parts keeps spaces inside the argument; a blank line yields
        // an empty command word and does nothing.
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "click":
                // The named object must exist and carry a component implementing
                // IPointerClickHandler; the click is delivered at once with a fresh
                // PointerEventData, and no frame runs.
                GameObject.Find(arg).GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
                break;
            case "wait":
                // Seconds divided by the frame length, rounded: 0.5 gives 30 frames, while 0.005
                // gives round(0.3) = 0 and runs none. The invariant culture makes a dot the
                // decimal mark whatever the machine's locale.
                for (int i = (int)Math.Round(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / Frame); i > 0; i--)
                {
                    PlayerLoop.RunFrame(Frame);
                }

                break;
            case "network":
                // Any argument other than on turns the network off.
                Application.internetReachability = arg == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                break;
            case "signin":
                // The saved-game client reads this flag on each open, read and commit, so the
                // change applies to the next call.
                PlayGamesPlatform.signedIn = arg == "on";
                break;
            case "show":
                Show();
                break;
            case "record":
                byte[] bytes = File.ReadAllBytes(arg);
                string text = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                // Text that starts with a brace, or is the word null, is read as plain JSON;
                // anything else goes to the encrypted reader as raw bytes.
                InfoData record = text.StartsWith("{") || text == "null" ? InfoData.FromJson(text) : InfoData.FromEncryptJson(bytes);
                Console.WriteLine(record == null ? "null" : record.ToJson());
                break;
            case "":
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    private static void Show()
    {
        Console.WriteLine("canvases shown: " + string.Join(" ", Canvases.Where(c => GameObject.Find(c).GetComponent<Canvas>().enabled)));
        Console.WriteLine("stage input: " + GameObject.Find("StageCanvas").GetComponent<CanvasGroup>().interactable
                          + ", mode " + GameObject.Find("StageCanvas").GetComponent<StageCanvasController>().stageMode
                          + ", sync progress " + GameObject.Find("SyncCanvas").GetComponent<SyncAlert>().progress);
        Console.WriteLine("line bottom " + GameObject.Find("btn_settings_line").GetComponent<RectTransform>().offsetMin.y
                          + ", gear " + GameObject.Find("settings_gear").transform.localEulerAngles.z
                          + ", background alpha " + GameObject.Find("settings_bg").GetComponent<Image>().color.a);
        Console.WriteLine("rows x: " + string.Join(" ", Rows.Select(r => r + "=" + GameObject.Find(r).transform.localPosition.x)));
        Console.WriteLine("toggles: " + string.Join(" ", Toggles.Select(t => t + "=" + GameObject.Find(t).GetComponent<Toggle>().isOn)));
        AudioSource music = GameObject.Find("SoundController").GetComponent<AudioSource>();
        Console.WriteLine("music: " + (music.isPlaying ? music.clip.name : "stopped"));
        string file = Path.Combine(Application.persistentDataPath, AppContext.gameDataPath);
        // Prints the file's whole text, or none before anything has saved it.
        Console.WriteLine("game data file: " + (File.Exists(file) ? File.ReadAllText(file) : "none"));
        // Lists the PNG files in the coloring and custom folders by path relative to the data
        // folder. Directory.GetFiles throws if either folder is missing, and LoadGameData is what
        // creates them.
        Console.WriteLine("thumbnails: " + string.Join(" ", new[] { "coloring", "custom" }
            .SelectMany(d => Directory.GetFiles(Path.Combine(Application.persistentDataPath, d), "*.png"))
            .Select(f => Path.GetRelativePath(Application.persistentDataPath, f))));
    }
}
