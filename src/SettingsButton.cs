/*
 * Drives an in-game settings panel: it builds the open and close tweens, shows and hides the
 * settings canvas, saves audio and vibration toggles to a local JSON file, and saves or restores
 * game data through a cloud service. Start must run before any click, because it creates the
 * background, line, gear and close-button tweens and the 17 paired row tweens that StartAnimation
 * and the line tween's update callback drive. The isClicked flag holds whether the panel is open,
 * and clickCount records whether a close has run, which changes tween direction and toggle wiring.
 * Loading cloud or local data rewrites every thumbnail, reloads the stage list, and reports
 * progress on a SyncAlert through _loadingCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ColoringLuna;
using ColoringLuna.Config;
using ColoringLuna.Event;
using PaintCraftPro.SVGImporter;
using pEventBus;
using Toki.Tween;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ToastPlugin;
using Image = UnityEngine.UI.Image;

/// <summary>
/// Attached to a UI object that opens and closes the panel on pointer click, alongside the gear and
/// close buttons that Start wires to the same open/close logic.
/// </summary>
public class SettingsButton : MonoBehaviour, IPointerClickHandler
{
    public GameObject settingsPanel;
    /// <summary>
    /// True while the panel is open or opening; flipped by the gear and by OnPointerClick, forced
    /// false by the close button, and read by the line tween callbacks to choose reveal or hide.
    /// </summary>
    [HideInInspector] private bool isClicked;
    /// <summary>
    /// One TweenNode per settings row or divider, top to bottom: each pairs that row's slide-in
    /// tween with its slide-out tween.
    /// </summary>
    private TweenNode[] _txtRevealTweens = new TweenNode[17];
    private IXTween[] _txtRevealInTweens = new IXTween[17];
    /// <summary>
    /// Indexed in reverse row order: slot k holds the exit tween of row 16 - k, so the bottom row's
    /// exit is in slot 0.
    /// </summary>
    private IXTween[] _txtRevealOutTweens = new IXTween[17];
    private IXTween _bgFadeInTween;
    private IXTween _lineTween;
    private IXTween _gearTween;
    private IXTween _closeButtonTween;
    /// <summary>
    /// Total length in seconds of the main tweens; the row tweens are shortened from it by
    /// multiples of _time.
    /// </summary>
    private float _duration = 1f;

    /// <summary>
    /// Per-row stagger: used both as a duration step in seconds and as a step in line-tween
    /// progress when deciding when a row starts.
    /// </summary>
    private float _time = 0.05f;

    /// <summary>
    /// Start values for the four tweens in StartAnimation, in the order background, line, gear,
    /// close button; InitPositions sets all four to 1.
    /// </summary>
    private readonly float[] _positions = new float[4];
    private GameObject selectedToggle;
    private int selectedCount;
    /// <summary>
    /// Incremented once per tween each time a close animation is queued, so four times per close;
    /// any value above 0 means the panel has been closed at least once.
    /// </summary>
    private int clickCount;
    /// <summary>
    /// Temporary SVG renderer made by _SaveThumbnailData and destroyed on the main thread after the
    /// thumbnails are refreshed.
    /// </summary>
    private GameObject _tmpSVGRenderer;
    private SyncAlert _alert;
    /// <summary>
    /// Progress counter shared by _SaveThumbnailData and _RefreshThumbnails; each game adds 1 in
    /// each pass, so the full load counts to twice the number of games.
    /// </summary>
    private int _loadingCount;

    // Start is called before the first frame update
    private void Start()
    {
        // Must run before the tweens are built, since StartAnimation reads _positions for every
        // play.
        InitPositions();
        
        var go = GameObject.Find("settings_bg");
        var img = GameObject.Find("settings_bg").GetComponent<Image>();
        // Fades the settings background image's alpha from 0 to 1 over _duration.
        _bgFadeInTween = XTween.ToColor(img, XColorHash.New
                .AddAlpha(0, 1),
                _duration, new Toki.Tween.SineEaseInOut())
            .SetLock();

        go = GameObject.Find("btn_settings_line");
        // The line tween is the master clock: its update and complete callbacks below schedule the
        // row tweens and the modal dismissal.
        _lineTween = XTween.To(go,
                XHash.New
                    .AddBottom(-1750)
                , _duration, new Toki.Tween.SineEaseInOut())
            .SetLock();

        go = GameObject.Find("settings_gear");
        // Gear toggles between open and closed; the modal is shown only on the open transition,
        // while hiding happens later in the line tween's OnComplete.
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            isClicked = !isClicked;
            StartAnimation(isClicked);
            AppContext.isShowSettings = isClicked;
            if (isClicked)
            {
                ShowSettingsModal();
            }
        });
        _gearTween = XTween.To(go,
            XHash.New
                .AddRotationZ(360),
            _duration, new Toki.Tween.SineEaseInOut()).SetLock();

        go = GameObject.Find("btn_settings_close");
        // Always closes, whatever the current state; the canvas itself is disabled only when the
        // reverse line tween completes.
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            isClicked = false;
            StartAnimation(isClicked);
            AppContext.isShowSettings = false;
        });
        _closeButtonTween = XTween.To(go,
                XHash.New
                    .AddScale(new Vector3(1f, 1f, 1f))
                    .AddRotationZ(360),
                _duration, new Toki.Tween.SineEaseInOut())
            .SetLock();

        go = GameObject.Find("txt_how_to");
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            ShowHowTo();
        });

        go = GameObject.Find("txt_data_save");
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Save Data
            SaveData();
        });

        go = GameObject.Find("txt_data_load");
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Load Data
            LoadData();
        });

        go = GameObject.Find("txt_prologue");
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            ShowPrologue();
        });

        go = GameObject.Find("txt_epilogue");
        go.GetComponent<Button>().onClick.AddListener(delegate
        {
            ShowEpilogue();
        });
        
        // Text Reveal Tweens
        var easeOut = new ExponentialEaseOut();
        var easeOut2 = new ExponentialEaseOut();
        go = GameObject.Find("txt_sound");
        // Each InX value is the on-screen x target of a text row or divider, and each OutX value its
        // off-screen exit position. y is kept from the current local position.
        float soundInX = 248, soundOutX=-1000, dividerInX = 200, dividerOutX=-1140;
        // Row 0 enters over 1 - 0.05 = 0.95 s; each later row enters 0.05 s faster, down to 0.15 s
        // for row 16.
        _txtRevealInTweens[0] = XTween.To(go,
            XHash.New
                .AddPosition(soundInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 1, easeOut).SetLock();
        // Row 0 exits over 1 - 0.05 * 17 = 0.15 s and is stored in slot 16, so the top row has the
        // shortest exit and the bottom row the longest.
        _txtRevealOutTweens[16] = XTween.To(go,
            XHash.New
                .AddPosition(soundOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 17, easeOut2).SetLock();
        // Pairs row 0's entry with its exit so PlayTxtRevealTween can stop one before starting the
        // other.
        _txtRevealTweens[0] = new TweenNode(_txtRevealInTweens[0], _txtRevealOutTweens[16]);

        go = GameObject.Find("horizontal1");
        _txtRevealInTweens[1] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 2, easeOut).SetLock();
        _txtRevealOutTweens[15] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 16, easeOut2).SetLock();
        _txtRevealTweens[1] = new TweenNode(_txtRevealInTweens[1], _txtRevealOutTweens[15]);

        go = GameObject.Find("txt_bgm1");
        float textInX = 285, textOutX = -960;
        _txtRevealInTweens[2] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 3, easeOut).SetLock();
        _txtRevealOutTweens[14] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 15, easeOut2).SetLock();
        _txtRevealTweens[2] = new TweenNode(_txtRevealInTweens[2], _txtRevealOutTweens[14]);

        go = GameObject.Find("txt_bgm2");
        _txtRevealInTweens[3] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 4, easeOut).SetLock();
        _txtRevealOutTweens[13] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 14, easeOut2).SetLock();
        _txtRevealTweens[3] = new TweenNode(_txtRevealInTweens[3], _txtRevealOutTweens[13]);

        go = GameObject.Find("txt_bgm3");
        _txtRevealInTweens[4] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 5, easeOut).SetLock();
        _txtRevealOutTweens[12] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 13, easeOut2).SetLock();
        _txtRevealTweens[4] = new TweenNode(_txtRevealInTweens[4], _txtRevealOutTweens[12]);

        go = GameObject.Find("horizontal2");
        _txtRevealInTweens[5] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 6, easeOut).SetLock();
        _txtRevealOutTweens[11] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 12, easeOut2).SetLock();
        _txtRevealTweens[5] = new TweenNode(_txtRevealInTweens[5], _txtRevealOutTweens[11]);

        go = GameObject.Find("txt_vibration");
        float vibrationInX = 240, vibrationOutX = -1025;
        _txtRevealInTweens[6] = XTween.To(go,
            XHash.New
                .AddPosition(vibrationInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 7, easeOut).SetLock();
        _txtRevealOutTweens[10] = XTween.To(go,
            XHash.New
                .AddPosition(vibrationOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 11, easeOut2).SetLock();
        _txtRevealTweens[6] = new TweenNode(_txtRevealInTweens[6], _txtRevealOutTweens[10]);

        go = GameObject.Find("horizontal3");
        _txtRevealInTweens[7] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 8, easeOut).SetLock();
        _txtRevealOutTweens[9] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 10, easeOut2).SetLock();
        _txtRevealTweens[7] = new TweenNode(_txtRevealInTweens[7], _txtRevealOutTweens[9]);

        go = GameObject.Find("txt_data_save");
        _txtRevealInTweens[8] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 9, easeOut).SetLock();
        // The middle row (index 8) uses slot 8 for both directions, and both last 1 - 0.05 * 9 =
        // 0.55 s.
        _txtRevealOutTweens[8] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 9, easeOut2).SetLock();
        _txtRevealTweens[8] = new TweenNode(_txtRevealInTweens[8], _txtRevealOutTweens[8]);

        go = GameObject.Find("horizontal4");
        _txtRevealInTweens[9] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 10, easeOut).SetLock();
        _txtRevealOutTweens[7] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 8, easeOut2).SetLock();
        _txtRevealTweens[9] = new TweenNode(_txtRevealInTweens[9], _txtRevealOutTweens[7]);

        go = GameObject.Find("txt_data_load");
        _txtRevealInTweens[10] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 11, easeOut).SetLock();
        _txtRevealOutTweens[6] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 7, easeOut2).SetLock();
        _txtRevealTweens[10] = new TweenNode(_txtRevealInTweens[10], _txtRevealOutTweens[6]);

        go = GameObject.Find("horizontal5");
        _txtRevealInTweens[11] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 12, easeOut).SetLock();
        _txtRevealOutTweens[5] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 6, easeOut2).SetLock();
        _txtRevealTweens[11] = new TweenNode(_txtRevealInTweens[11], _txtRevealOutTweens[5]);

        go = GameObject.Find("txt_how_to");
        float howToInX = 205, howToOutX = -1050;
        _txtRevealInTweens[12] = XTween.To(go,
            XHash.New
                .AddPosition(howToInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 13, easeOut).SetLock();
        _txtRevealOutTweens[4] = XTween.To(go,
            XHash.New
                .AddPosition(howToOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 5, easeOut2).SetLock();
        _txtRevealTweens[12] = new TweenNode(_txtRevealInTweens[12], _txtRevealOutTweens[4]);

        go = GameObject.Find("horizontal6");
        _txtRevealInTweens[13] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 14, easeOut).SetLock();
        _txtRevealOutTweens[3] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 4, easeOut2).SetLock();
        _txtRevealTweens[13] = new TweenNode(_txtRevealInTweens[13], _txtRevealOutTweens[3]);

        go = GameObject.Find("txt_prologue");
        float prologueInX = 265, prologueOutX = -980;
        _txtRevealInTweens[14] = XTween.To(go,
            XHash.New
                .AddPosition(prologueInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 15, easeOut).SetLock();
        _txtRevealOutTweens[2] = XTween.To(go,
            XHash.New
                .AddPosition(prologueOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 3, easeOut2).SetLock();
        _txtRevealTweens[14] = new TweenNode(_txtRevealInTweens[14], _txtRevealOutTweens[2]);

        go = GameObject.Find("horizontal7");
        _txtRevealInTweens[15] = XTween.To(go,
            XHash.New
                .AddPosition(dividerInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 16, easeOut).SetLock();
        _txtRevealOutTweens[1] = XTween.To(go,
            XHash.New
                .AddPosition(dividerOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 2, easeOut2).SetLock();
        _txtRevealTweens[15] = new TweenNode(_txtRevealInTweens[15], _txtRevealOutTweens[1]);

        go = GameObject.Find("txt_epilogue");
        _txtRevealInTweens[16] = XTween.To(go,
            XHash.New
                .AddPosition(textInX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 17, easeOut).SetLock();
        _txtRevealOutTweens[0] = XTween.To(go,
            XHash.New
                .AddPosition(textOutX, go.GetComponent<RectTransform>().localPosition.y)
            , _duration - _time * 1, easeOut2).SetLock();
        // Row 16's exit sits in slot 0 and lasts 0.95 s, mirroring its 0.15 s entry.
        _txtRevealTweens[16] = new TweenNode(_txtRevealInTweens[16], _txtRevealOutTweens[0]);

        // Every update of the line tween rescans all 17 rows and starts whichever rows the current
        // line progress has just passed, so rows are driven by line progress rather than by their
        // own timers.
        _lineTween.AddOnUpdate(() =>
        {
            if (isClicked)
            {
                PlayTxtRevealTweens(_txtRevealTweens.GetEnumerator(), false);
            }
            else
            {
                PlayTxtRevealTweens(_txtRevealTweens.GetEnumerator(), true);
            }
        });

        // Fires at the end of both directions; the position and isClicked check limits dismissal
        // to a finished close while isClicked is still false, so reopening mid-close keeps the
        // canvas shown.
        _lineTween.AddOnComplete(() =>
        {
            if (_lineTween.Position == 1f && !isClicked)
            {
                DismissSettingsModal();
            }
        });
    }

    /// <summary>
    /// Writes the whole game data to the persisted JSON file before changing playback, so the saved
    /// flag matches the toggle even if the SoundController lookup fails.
    /// </summary>
    private void OnToggleSound(bool isChecked)
    {
        GameHelper.gameData.Settings.Sound = isChecked;
        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
            GameDataType.Serialize.ToJson(GameHelper.gameData));

        if (isChecked == false)
        {
            GameObject.Find("SoundController").GetComponent<SoundController>().Stop();
        }
        else
        {
            GameObject.Find("SoundController").GetComponent<SoundController>().Refresh(true);
        }
    }

    /// <summary>
    /// The toggle's GameObject name is the key into Settings.Bgm, so the toggles must be named like
    /// the dictionary keys (bgm1, bgm2, bgm3).
    /// </summary>
    private void OnToggleBgm(GameObject obj, Toggle toggle)
    {
        GameHelper.gameData.Settings.Bgm[obj.name] = toggle.isOn;
        // SelectedBgm changes only when a track is switched on; switching one off leaves
        // SelectedBgm as it was.
        if (toggle.isOn)
        {
            GameHelper.gameData.Settings.SelectedBgm = obj.name;
        }

        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
            GameDataType.Serialize.ToJson(GameHelper.gameData));

        // Passes the track name so SoundController can apply this one change.
        GameObject.Find("SoundController").GetComponent<SoundController>().Refresh(obj.name);
    }

    /// <summary>
    /// Settings.Vibrator is a nullable bool; once toggled it always holds a concrete value.
    /// </summary>
    private void OnToggleVibrator(bool isChecked)
    {
        GameHelper.gameData.Settings.Vibrator = isChecked;
        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
            GameDataType.Serialize.ToJson(GameHelper.gameData));
    }

    private void ShowHowTo()
    {
        GameObject.Find("HowToPlayCanvas").GetComponent<HowToPlay>().Show();
    }

    /// <summary>
    /// Checks connectivity, shows a blocking curtain, waits 0.1 s, signs in to the games service,
    /// then uploads the serialized game data.
    /// </summary>
    private void SaveData()
    {
        StartCoroutine(NetworkUtils.checkInternetConnection(isConnected =>
        {
            if (!isConnected)
            {
                ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"));
                return;
            }
            
            // The curtain canvas covers the UI while sign-in runs.
            GameObject.Find("Curtain").GetComponent<Canvas>().enabled = true;
            Timer.Register(0.1f, () =>
            {
                PlayGameServiceHelper.Init(success =>
                {
                    if (success)
                    {
                        // The "saved" toast is shown only when the write succeeds.
                        GameHelper.WriteCloudData(Application.persistentDataPath + "/" + AppContext.gameDataPath,
                            GameDataType.Serialize.ToJson(GameHelper.gameData), (status, metadata) =>
                            {
                                ToastHelper.ShowToast(Localized.GetString(status == SavedGameRequestStatus.Success ? "saved" : "please_try_again"));
                            });
                    }
                    else
                    {
                        ToastHelper.ShowToast(Localized.GetString("please_try_again"));
                    }

                    // Runs in the Init callback right after WriteCloudData is called, not from its
                    // completion callback, so the curtain closes whether or not the write has
                    // reported back.
                    GameObject.Find("Curtain").GetComponent<Canvas>().enabled = false;
                });
            });
        }));
    }

    /// <summary>
    /// Two paths: sandbox reloads local data only, otherwise the cloud copy is downloaded, written
    /// over the local file and reloaded; both then regenerate and refresh thumbnails.
    /// </summary>
    private void LoadData()
    {
        StartCoroutine(NetworkUtils.checkInternetConnection(isConnected =>
        {
            if (!isConnected)
            {
                ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"));
                return;
            }
            
            // Reset before either path so progress starts from 0 for this load.
            _loadingCount = 0;
            if (AppContext.isSandbox)
            {
                _alert = GameObject.Find("SyncCanvas").GetComponent<SyncAlert>();
                _alert.Show();
                GameHelper.LoadGameData();

                // Starts the thumbnail pass after a 0.1 s timer; the temporary renderer is
                // destroyed only after both coroutines finish.
                Timer.Register(0.1f, () =>
                {
                    StartCoroutine(_SaveThumbnailData(() =>
                    {
                        StartCoroutine(_RefreshThumbnails(() =>
                        {
                            ToastHelper.ShowToast(Localized.GetString("data_has_been_loaded"));
                            _alert.Hide();

                            UnityFx.Async.AsyncUtility.SendToMainThread(() =>
                            {
                                if (_tmpSVGRenderer != null)
                                {
                                    Destroy(_tmpSVGRenderer);
                                }
                            });
                        }));
                    }));
                });
                // Ends the sandbox path so the cloud download below is not reached.
                return;
            }

            // Only a notice: the cloud load still continues after this toast.
            if (GameHelper.gameData.IsLoadCloudData)
            {
                ToastHelper.ShowToast(Localized.GetString("data_has_already_loaded_from_the_server"));
            }
            
            _alert = GameObject.Find("SyncCanvas").GetComponent<SyncAlert>();
            _alert.Show();

            Timer.Register(0.1f, () =>
            {
                // The callback's bytes decide the outcome: null shows the network error, a
                // non-empty array is loaded, and an empty array means nothing was saved.
                GameHelper.LoadCloudGameData((filename, status, bytes) =>
                {
                    if (bytes == null)
                    {
                        _alert.Hide();
                        ToastHelper.ShowToast(Localized.GetString("please_check_the_network_status"));
                    }
                    else if (bytes.Length > 0)
                    {
                        var gameData = GameDataType.GameData.FromJson(System.Text.Encoding.UTF8.GetString(bytes));
                        // Marks the data as loaded from the cloud before writing it, so a later
                        // LoadData shows the already-loaded notice.
                        gameData.IsLoadCloudData = true;
                        GameHelper.WriteJsonData(Application.persistentDataPath +
                                                 "/" + AppContext.gameDataPath,
                            GameDataType.Serialize.ToJson(gameData));

                        // Reloads GameHelper.gameData from the file just written, so the thumbnail
                        // passes read the downloaded games.
                        GameHelper.LoadGameData();
                        StartCoroutine(_SaveThumbnailData(() =>
                        {
                            StartCoroutine(_RefreshThumbnails(() =>
                            {
                                ToastHelper.ShowToast(Localized.GetString("data_has_been_loaded"));
                                _alert.Hide();

                                UnityFx.Async.AsyncUtility.SendToMainThread(() =>
                                {
                                    if (_tmpSVGRenderer != null)
                                    {
                                        Destroy(_tmpSVGRenderer);
                                    }
                                });
                            }));
                        }));
                    }
                    else
                    {
                        _alert.Hide();
                        ToastHelper.ShowToast(Localized.GetString("there_is_no_saved_data"));
                    }
                });
            });
        }));
    }

    /// <summary>
    /// Renders, for every game, a coloring and a custom PNG thumbnail through one temporary
    /// SVGRenderer, one game per frame, then invokes callback.
    /// </summary>
    private IEnumerator _SaveThumbnailData(Action callback)
    {
        int idx = 0;
        GameDataType.Game[] games = GameHelper.gameData.Games;
        var asset = (GameObject)Resources.Load("TmpSVGRenderer");
        // Parented under this object's parent; the instance is kept in _tmpSVGRenderer so LoadData
        // can destroy it after the refresh.
        _tmpSVGRenderer = Instantiate(asset, transform.parent.transform, false);
        SVGImporter.SVGRenderer renderer = _tmpSVGRenderer.GetComponent<SVGImporter.SVGRenderer>();
        _alert.StartProgress();
        foreach (GameDataType.Game game in games)
        {
            // Progress is reported before the count rises: with 10 games this pass shows 0/20
            // through 9/20 and leaves _loadingCount at 10.
            _alert.Progress((float)_loadingCount / (GameHelper.gameData.Games.Length * 2));
            SVGImporter.SVGAsset svg = Resources.Load<SVGImporter.SVGAsset>(game.Asset.Coloring.File);
            renderer.vectorGraphics = svg;

            // The path has no extension here; SaveThumbnailImageSync adds .png, giving names like
            // <Coloring>_0.png under the coloring folder.
            SaveThumbnailImageSync(renderer, "coloring", idx, Application.persistentDataPath + "/" +
                                                          "coloring/" + GameHelper.gameData.ThumbnailName.Coloring +
                                                          "_" + idx);
            SaveThumbnailImageSync(renderer, "custom", idx, Application.persistentDataPath + "/" +
                                                          "custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" +
                                                          idx);
            _loadingCount++;
            idx++;
            // Yielding once per game spreads the rendering across frames so the progress bar can
            // redraw.
            yield return null;
        }

        callback.Invoke();
    }

    /// <summary>
    /// Reloads each saved PNG into the matching stage thumbnail for the current game mode, then
    /// rebuilds the stage and the visible scene view before invoking callback.
    /// </summary>
    private IEnumerator _RefreshThumbnails(Action callback)
    {
        GameDataType.Game[] games = GameHelper.gameData.Games;
        GameObject content = GameObject.Find("StageContent");
        byte[] bytes;
        string path = "";
        StageCanvasController stageCanvas = GameObject.Find("StageCanvas").GetComponent<StageCanvasController>();
        for (int i = 0; i < games.Length; i++)
        {
            // Only the current mode's thumbnails are read back, though both sets were written.
            if (AppContext.gameMode == GameMode.Coloring)
            {
                path = Application.persistentDataPath + "/" +
                       "coloring/" + GameHelper.gameData.ThumbnailName.Coloring + "_" + i + ".png";
            }
            else
            {
                path = Application.persistentDataPath + "/" +
                       "custom/" + GameHelper.gameData.ThumbnailName.Custom + "_" + i + ".png";
            }

            bytes = System.IO.File.ReadAllBytes(path);
            // Assumes the i-th RawImage under StageContent shows game i and holds a Texture2D;
            // LoadImage replaces that texture's pixels in place.
            ImageConversion.LoadImage((Texture2D)content.GetComponentsInChildren<RawImage>()[i].texture, bytes);

            _loadingCount ++;
            // Increments before reporting, so with 10 games this pass shows 11/20 through 20/20
            // and ends at 1.0.
            _alert.Progress((float)_loadingCount / (GameHelper.gameData.Games.Length * 2));
            yield return null;
        }

        bytes = null;
        stageCanvas.SetGameStage();
        // Switches the stage mode when the loaded data's LastMode differs from what the stage
        // canvas shows.
        if (!stageCanvas.stageMode.Equals(GameHelper.gameData.LastMode))
        {
            GameObject.Find("StageModeButtonHandler").GetComponent<StageModeButtonHandler>().SwitchMode();
        }

        // Only the LaunchView and SelectView scenes have a view refreshed; other scenes skip this
        // step.
        if (AppContext.currentScene.Equals("LaunchView"))
        {
            GameObject.Find("SelectUICanvas").GetComponent<LaunchSelectViewController>().RefreshView();
        }
        else if (AppContext.currentScene.Equals("SelectView"))
        {
            GameObject.Find("UICanvas").GetComponent<SelectViewController>().RefreshView();
        }

        callback.Invoke();
    }

    /// <summary>
    /// Looks in the folder above Application.dataPath for the first file ending in .exe, .x86,
    /// .x86_64 or .app (case-insensitive), starts it and quits; if nothing matches, the app keeps
    /// running.
    /// </summary>
    private void Restart()
    {
        string[] exeExts = new[] { "exe", "x86", "x86_64", "app" };
        string exeFolder = Application.dataPath + "/..";
        foreach (string filePath in System.IO.Directory.GetFiles(exeFolder))
        {
            foreach (string ext in exeExts)
            {
                if (filePath.ToLower().EndsWith("." + ext))
                {
                    System.Diagnostics.Process.Start(filePath);
                    Application.Quit();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Both prologue and epilogue canvases use the Epilogue component, looked up by canvas name.
    /// </summary>
    private void ShowPrologue()
    {
        GameObject.Find("PrologueCanvas").GetComponent<Epilogue>().Show();
    }

    private void ShowEpilogue()
    {
        GameObject.Find("EpilogueCanvas").GetComponent<Epilogue>().Show();
    }

    /// <summary>
    /// Blocks input on the stage behind the panel, announces the Show event, enables the settings
    /// canvas, and on opens before the first close also loads the toggles and attaches their
    /// listeners.
    /// </summary>
    private void ShowSettingsModal()
    {
        GameObject go = GameObject.Find("StageCanvas");
        if (go != null)
        {
            go.GetComponent<CanvasGroup>().interactable = go.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        EventBus<SettingsEvent>.Raise(new SettingsEvent() { state = ColoringLuna.Event.SettingsEvent.State.Show });
        GameObject.Find("SettingsCanvas").GetComponent<Canvas>().enabled = true;
        // After a close, clickCount is above 0 and the toggles were already wired; returning here
        // keeps listeners from being added again on every open.
        if (clickCount > 0) return;

        GameObject go1 = GameObject.Find("sound");
        // isOn is set before AddListener so loading the saved value does not trigger OnToggleSound
        // and a needless save.
        go1.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Sound;
        go1.GetComponent<Toggle>().onValueChanged.AddListener(OnToggleSound);

        GameObject go2 = GameObject.Find("bgm1");
        // Indexing Bgm throws if the saved dictionary lacks the key "bgm1"; the same holds for
        // bgm2 and bgm3 below.
        go2.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm1"];
        go2.GetComponent<Toggle>().onValueChanged.AddListener((a) => { OnToggleBgm(go2, go2.GetComponent<Toggle>()); });

        GameObject go3 = GameObject.Find("bgm2");
        go3.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm2"];
        go3.GetComponent<Toggle>().onValueChanged.AddListener((a) => { OnToggleBgm(go3, go3.GetComponent<Toggle>()); });

        GameObject go4 = GameObject.Find("bgm3");
        go4.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Bgm["bgm3"];
        go4.GetComponent<Toggle>().onValueChanged.AddListener((a) => { OnToggleBgm(go4, go4.GetComponent<Toggle>()); });

        GameObject go5 = GameObject.Find("toggle_vibration");
        // A vibration setting that was never saved (null) shows as off.
        if (GameHelper.gameData.Settings.Vibrator == null)
        {
            go5.GetComponent<Toggle>().isOn = false;
        }
        else
        {
            go5.GetComponent<Toggle>().isOn = GameHelper.gameData.Settings.Vibrator.Value;
        }

        go5.GetComponent<Toggle>().onValueChanged.AddListener(OnToggleVibrator);
    }

    /// <summary>
    /// Counterpart of ShowSettingsModal, called from the line tween's OnComplete: restores stage
    /// input, hides the canvas, then raises the Close event.
    /// </summary>
    private void DismissSettingsModal()
    {
        GameObject go = GameObject.Find("StageCanvas");
        if (go != null)
        {
            go.GetComponent<CanvasGroup>().interactable = go.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        GameObject.Find("SettingsCanvas").GetComponent<Canvas>().enabled = false;
        EventBus<SettingsEvent>.Raise(new SettingsEvent() { state = ColoringLuna.Event.SettingsEvent.State.Close });
    }

    /// <summary>
    /// Counts the BGM toggles currently on in the scene, reading the live toggle state rather than
    /// the saved settings.
    /// </summary>
    private int bgmSelectedCount()
    {
        int count = 0;
        var bgm1 = GameObject.Find("bgm1");
        var bgm2 = GameObject.Find("bgm2");
        var bgm3 = GameObject.Find("bgm3");

        if (bgm1.GetComponent<Toggle>().isOn) count++;
        if (bgm2.GetComponent<Toggle>().isOn) count++;
        if (bgm3.GetComponent<Toggle>().isOn) count++;

        return count;
    }

    /// <summary>
    /// Reads the saved Bgm map instead of the toggles; true only when two or more tracks are
    /// enabled.
    /// </summary>
    private bool isMultipleBgm()
    {
        int count = 0;

        foreach (var kv in GameHelper.gameData.Settings.Bgm)
        {
            if (kv.Value)
            {
                count++;
            }
        }

        return count > 1;
    }

    /// <summary>
    /// Same toggle as the gear listener: flips isClicked, runs the animation, and shows the modal
    /// only when opening.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        isClicked = !isClicked;
        StartAnimation(isClicked);
        if (isClicked)
        {
            ShowSettingsModal();
        }
    }

    /// <summary>
    /// Plays all four main tweens in the same direction; the line tween's callbacks then take care
    /// of the row tweens and the dismissal.
    /// </summary>
    private void StartAnimation(bool isClicked)
    {
        PlayTween(_bgFadeInTween, _positions[0], isClicked);
        PlayTween(_lineTween, _positions[1], isClicked);
        PlayTween(_gearTween, _positions[2], isClicked);
        PlayTween(_closeButtonTween, _positions[3], isClicked);
    }

    private void InitPositions()
    {
        for (int i = 0; i < _positions.Length; i++)
        {
            _positions[i] = 1f;
        }
    }

    /// <summary>
    /// Stops linkedTween once observerTween's Position is past pos while tween is playing; when
    /// tween is not playing, nothing is stopped.
    /// </summary>
    private void PlayTxtTween(IXTween observerTween, IXTween linkedTween, IXTween tween, float pos)
    {
        if (observerTween.Position > pos && !tween.IsPlaying)
        {
            if (tween.IsPlaying)
            {
                tween.Stop();
                return;
            }
        }
        else if (observerTween.Position > pos && tween.IsPlaying)
        {
            linkedTween.Stop();
        }
    }

    /// <summary>
    /// Pairs each enumerated tween with linkedTweens at the same index, with thresholds 0.1, 0.2,
    /// 0.3 and so on; linkedTweens must be at least as long as the enumeration.
    /// </summary>
    private void PlayTxtTweens(List<IXTween> linkedTweens, IEnumerator tweens)
    {
        int idx = 0;
        while (tweens.MoveNext())
        {
            PlayTxtTween(_lineTween, linkedTweens[idx], (IXTween)tweens.Current, idx * 0.1f + 0.1f);
            idx++;
        }
    }

    /// <summary>
    /// Starts one row's entry or exit when the line tween's progress lands just past the row's
    /// threshold, stopping the opposite tween first and resuming from where it had reached.
    /// </summary>
    private void PlayTxtRevealTween(IXTween observerTween, TweenNode tweenNode, float pos, bool isReverse)
    {
        if (!isReverse)
        {
            // Row idx has threshold pos = (idx + 1) * 0.05 and fires while the line is up to 0.1
            // beyond it; threshold plus entry duration always equals _duration, e.g. row 4 at 0.25
            // with a 0.75 s entry.
            if ((observerTween.Position - pos) > 0.0000001 && (observerTween.Position - pos) < 0.1)
            {
                // The IsPlaying check keeps later update ticks inside the same 0.1 window from
                // restarting a row that has already begun.
                if (!tweenNode.tween.IsPlaying)
                {
                    var position = 1f;
                    // When the exit is still running, the entry starts from 1 minus its own
                    // Position instead of from 0.
                    if (tweenNode.reverseTween.IsPlaying)
                    {
                        tweenNode.reverseTween.Stop();
                        position = Mathf.Min(tweenNode.tween.Position, position);
                    }

                    // The entry is skipped only when the exit has been launched and sits at
                    // position 0.
                    if (!tweenNode.reverseTween.IsLaunched || tweenNode.reverseTween.Position != 0)
                    {
                        tweenNode.tween.SetLaunched(true);
                        tweenNode.tween.Play(1f - position);
                    }
                }
            }
        }
        else
        {
            // For hiding, thresholds are mirrored to 1 - pos: row 0 checks 0.95 and row 16 checks
            // 0.15.
            if ((observerTween.Position - (1 - pos)) > 0.0000001 && (observerTween.Position - (1 - pos)) < 0.1)
            {
                if (!tweenNode.reverseTween.IsPlaying)
                {
                    var position = 1f;
                    if (tweenNode.tween.IsPlaying)
                    {
                        tweenNode.tween.Stop();
                        position = Mathf.Min(tweenNode.reverseTween.Position, position);
                    }

                    if (!tweenNode.tween.IsLaunched || tweenNode.tween.Position != 0)
                    {
                        // An exit runs only for a row whose entry has been launched, so rows never
                        // revealed are not animated out.
                        if (tweenNode.tween.IsLaunched)
                        {
                            tweenNode.reverseTween.SetLaunched(true);
                            tweenNode.reverseTween.Play(1f - position);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Thresholds step by _time in array order, from 0.05 for the top row to 0.85 for the bottom
    /// one.
    /// </summary>
    private void PlayTxtRevealTweens(IEnumerator tweens, bool isReverse)
    {
        var idx = 0;
        while (tweens.MoveNext())
        {
            var tweenNode = (TweenNode)tweens.Current;
            PlayTxtRevealTween(_lineTween, tweenNode, (idx + 1) * _time, isReverse);
            idx++;
        }
    }

    /// <summary>
    /// The pos argument is replaced in both branches: 1 when the tween is idle, so Play(0) starts
    /// from the beginning, or the stopped tween's Position when interrupted, so play resumes from 1
    /// minus that point.
    /// </summary>
    private void PlayTween(IXTween tween, float pos, bool isClicked)
    {
        if (isClicked)
        {
            if (tween.IsPlaying)
            {
                tween.Stop();
                pos = tween.Position;
            }
            else
            {
                pos = 1f;
            }

            // The play is deferred by a 0.001 s timer rather than started immediately after Stop.
            Timer.Register(0.001f, () =>
            {
                // After the first close, SetReverse is applied on opening too, since each close
                // already applied it to these same tween objects.
                if (clickCount > 0)
                {
                    tween.SetReverse();
                }

                tween.Play(1f - pos);
            });
        }
        else
        {
            if (tween.IsPlaying)
            {
                tween.Stop();
                pos = tween.Position;
            }
            else
            {
                pos = 1f;
            }
            
            // Every close plays in reverse and adds 1 to clickCount, so one close with four tweens
            // raises it by 4.
            Timer.Register(0.001f, () =>
            {
                tween.SetReverse();
                tween.Play(1f - pos);
                clickCount++;
            });
        }
    }

    /// <summary>
    /// Renders the renderer's SVG mesh to a texture and shrinks it when scale is below 1; at 1 or
    /// above the full-size texture is returned.
    /// </summary>
    private Texture2D GetCanvasImage(SVGImporter.SVGRenderer renderer, float scale)
    {
        string svgFilePath = renderer.vectorGraphics.svgFile;
        Texture2D img;
        MeshFilter mf = renderer.GetComponent<MeshFilter>();
        SVGImporterUtil.GetTextures2(svgFilePath, mf.mesh,
            out img, 4, 250, FilterMode.Bilinear);
        if (scale < 1)
        {
            return TextureUtils.ResizeTexture(img, TextureUtils.ImageFilterMode.Biliner, scale);
        }

        return img;
    }

    private void SaveThumbnailImageSync(SVGImporter.SVGRenderer renderer, string mode, int idx, string path)
    {
        SVGHelper.InitLayers(renderer, mode, idx);
        // The float cast makes the division fractional: a thumbnail width half of SVG_SIZE gives
        // scale 0.5.
        Texture2D img = GetCanvasImage(renderer, (float)GameHelper.gameData.ThumbnailSize.Width / AppContext.SVG_SIZE);
        byte[] bytes = ImageConversion.EncodeToPNG(img);
        System.IO.File.WriteAllBytes(path + ".png", bytes);
        bytes = null;
        // The rendered texture is also cached by game index when a thumbnail array exists, so it
        // can be used without rereading the file.
        if (AppContext.thumbnails != null)
        {
            AppContext.thumbnails[idx] = img;
        }
    }
}
