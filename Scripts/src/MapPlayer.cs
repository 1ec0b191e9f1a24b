/*
 * Plays one map: it reads the map's info and inputs, spawns a key object for each input on a
 * timeline, and loads the song and background. Once the song starts, it scrolls the timeline left.
 * Start takes mapName from a PlayManager if one exists. It runs ReadData before SpawnInputs,
 * LoadAudioClip and SetBackground, because all three read mapInfo or inputs. Update drives the
 * progress bar, the beat shake and the play clock, and, once inputs.inputs is empty, a count-up of
 * the results before EndScreen. Menu, Retry and the back-quote key leave through coroutines that
 * fade out and load a scene, and PauseManager reads time and calls SetCursorVisiblity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using SoldeNix;
using EverlyUsersManager;
using PriveRex;
using DalsaVia;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class MapPlayer : MonoBehaviour
{
    public string mapName;

    /// <summary>
    /// World units the timeline moves per second; Awake replaces the inspector value with
    /// ColorManager.scrollSpeed, and SpawnInputs places keys with the same value, so key spacing
    /// and scroll speed match.
    /// </summary>
    public float scrollSpeed = 5f;
    MapInfo mapInfo;

    public Inputs inputs;
    /// <summary>
    /// ReadData gives this its own List copy of inputs.inputs, so entries later removed from
    /// inputs.inputs do not change the list SpawnInputs indexes.
    /// </summary>
    public Inputs inp = new Inputs();

    public Transform timeLine;

    public GameObject keyPrefab;

    /// <summary>
    /// Set by StartSong; until then Update neither moves the timeline nor advances time.
    /// </summary>
    [HideInInspector] public bool started;

    /// <summary>
    /// Seconds of play, advanced in Update only while started and not paused; PauseManager seeks
    /// the song to this value on resume.
    /// </summary>
    public float time;

    public TMP_Text mapNameText;

    public TMP_Text artistNameText;

    public TMP_Text timeText;

    public AudioSource song;

    public SpriteRenderer background;
    
    Sprite defaultBackground;

    public PauseManager pauseManager;

    /// <summary>
    /// Index into inp.inputs of the next input to spawn; SpawnInputs advances it once per key
    /// created.
    /// </summary>
    public int meow;
    /// <summary>
    /// Seconds, counted down after inputs.inputs runs empty during play, before EndScreen may open.
    /// </summary>
    float untilEndScreen = 1f;

    public Transform endScreen;

    bool triggeredEnd;

    /// <summary>
    /// Shown result values, eased toward InputManager's figures each frame so the end screen counts
    /// up instead of jumping.
    /// </summary>
    double perfects, goods, misses;

    double accuracy;

    public Animator blackPanelAnim;

    public TMP_Text perfectText;
    public TMP_Text goodText;
    public TMP_Text missText;
    public TMP_Text accText;
    public GameObject scrobbleText;

    private MouseCursor mouse;

    /// <summary>
    /// Countdown that hides the cursor when it reaches zero without mouse movement; CursorVisCo
    /// resets and lowers it.
    /// </summary>
    float untilMouseInvis;

    InputManager inputManager;

    public Sprite enterSprite;
    public Sprite spaceSprite;
    public Sprite capsLockSprite;
    public Sprite anySprite;

    /// <summary>
    /// Set when a restart, retry or menu exit begins, so later triggers are ignored until the scene
    /// changes.
    /// </summary>
    bool transitioning;

    float beatTime;

    public Animator backgroundAnim;

    public Image progressSlider;

    /// <summary>
    /// Time of the last input, used as the end of the progress bar; it stays 0 for a map with no
    /// inputs, and Update then targets an empty bar.
    /// </summary>
    float length;

    public GameObject blackPanel;

    private ResourceManager rm;

    private ColorManager colorMan;

    Color noteColor;
    Color noteTextColor;
    Color gradientColor;


    private void Awake() {
        scrollSpeed = FindObjectOfType<ColorManager>().scrollSpeed;
        mouse = FindObjectOfType<MouseCursor>();

        colorMan = FindObjectOfType<ColorManager>();
        
        ThemeInfo theme = ThemeManager.LoadUserThemeInfo();

        rm = ResourceManager.instance;

        // ResourceManager sprites replace the inspector sprites only when they are set, so the
        // inspector sprites act as fallbacks.
        if(rm.spaceSprite != null) {
            spaceSprite = rm.spaceSprite;
        }

        if(rm.enterSprite != null) {
            enterSprite = rm.enterSprite;
        }

        if(rm.capsLockSprite != null) {
            capsLockSprite = rm.capsLockSprite;
        }

        if(rm.anySprite != null) {
            anySprite = rm.anySprite;
        }

        // Definition of colors

        noteColor = GetColor(colorMan.noteColor, 255);

        noteTextColor = GetColor(colorMan.noteTextColor, 255);

        // Without a button gradient, gradientColor keeps default(Color), with all four components
        // zero, so SpawnInputs gives gradient images a fully transparent color; the alpha 65 is
        // out of 255, about 25%.
        if(theme.buttonGradient == true) {
            gradientColor = GetColor(colorMan.textColor2, 65);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // A PlayManager carried over from the previous scene overrides the inspector mapName.
        if(FindObjectOfType<PlayManager>() != null) {
            mapName = FindObjectOfType<PlayManager>().mapName;
        }
        
        inputManager = FindObjectOfType<InputManager>();

        ReadData();

        SpawnInputs();

        StartCoroutine(LoadAudioClip());

        SetBackground();

        defaultBackground = background.sprite;

        FindObjectOfType<ColorManager>().lfm.ScrobbleError -= (s, e) => {
            Debug.LogError(e.message);
        };
        FindObjectOfType<ColorManager>().lfm.ScrobbleSuccess += (s, e) => {
            if(scrobbleText != null) {
                scrobbleText.SetActive(true);
            }
        };
        FindObjectOfType<ColorManager>().lfm.ScrobbleError += (s, e) => {
            Debug.LogError(e.message);
        };

        // lfm.OnMapStart runs only when the user is logged in and has scrobbling on; EndScreen
        // checks the same pair before OnMapEnd.
        if(FindObjectOfType<ColorManager>().lfm.loggedIn == true && FindObjectOfType<ColorManager>().userSettings.scrobble == true) { 
            FindObjectOfType<ColorManager>()?.lfm?.OnMapStart(mapInfo);
        }

        StartCoroutine(CursorVisCo());

        if(inputs.inputs.Count > 0) {
            length = inputs.inputs[inputs.inputs.Count - 1].time;
        }

        StartCoroutine(CheckNoteCo());
    }

    /// <summary>
    /// Plays only when MapManager reports that mapName exists. It sets started, resets time to 0,
    /// starts the AudioSource, and passes the title, artist and map length to rpc.OnMapStart; the
    /// cast truncates the length, so 95.8 s is sent as 95.
    /// </summary>
    public void StartSong() {
        if(MapManager.MapExists(mapName)) {
            started = true;

            time = 0f;

            song.Play();

            FindObjectOfType<ColorManager>().rpc.OnMapStart(mapInfo.songInfo.title, mapInfo.songInfo.artist, (long)inputs.GetMapLength().TotalSeconds);
        }
    }

    /// <summary>
    /// Every 0.1 s of real time, activates the first inactive child of timeLine, in hierarchy
    /// order, whose x is below 10, then starts itself again; each pass turns on at most one key.
    /// </summary>
    IEnumerator CheckNoteCo() {
        yield return new WaitForSecondsRealtime(0.1f);

        foreach(Transform key in timeLine) {
            if(key.gameObject.active == false && key.position.x < 10f) {
                key.gameObject.SetActive(true);

                break;
            }
        }

        StartCoroutine(CheckNoteCo());
    }

    private void Update() {
        // Eases the fill toward time / length with factor 20 × deltaTime, which at 60 fps closes
        // about a third of the remaining gap each frame.
        progressSlider.fillAmount = Mathf.Lerp(progressSlider.fillAmount, length > 0 ? time / length : 0f, 20f * Time.deltaTime);

        if(started == true && FindObjectOfType<ColorManager>().backgroundShake == true) {
            beatTime += Time.deltaTime;

            // One beat lasts 60 / bpm seconds, e.g. 0.5 s at 120 bpm.
            if(beatTime > 60 / mapInfo.songInfo.bpm) {
                backgroundAnim.SetTrigger("Beat");

                beatTime = 0f;
            }
        }

        // Once inputs.inputs has no entries left during play, the pause menu is switched off,
        // untilEndScreen counts down and the result counters ease toward InputManager's figures.
        if(inputs.inputs.Count <= 0 && started == true) {
            untilEndScreen -= Time.deltaTime;

            pauseManager.gameObject.SetActive(false);

            // EndScreen opens once, after the one-second delay, and only while InputManager.health
            // is above zero.
            if(untilEndScreen < 0f && triggeredEnd == false && inputManager.health > 0f) {
                EndScreen();
            }
            
            // A lerp factor of 1 × deltaTime closes about 1/60 of the gap per frame at 60 fps,
            // giving a slow count-up; accuracy uses 5 and settles faster.
            perfects = Mathf.Lerp((float)perfects, (float)inputManager.perfects, 1f * Time.deltaTime);

            goods = Mathf.Lerp((float)goods, (float)inputManager.goods, 1f * Time.deltaTime);

            // Misses are totalKeys minus perfects and goods: 100 keys with 80 perfects and 15
            // goods give 5 misses.
            misses = Mathf.Lerp((float)misses, (float)(inputManager.totalKeys - (inputManager.perfects + inputManager.goods)), 1f * Time.deltaTime);

            accuracy = Mathf.Lerp((float)accuracy, (float)inputManager.accuracy, 5f * Time.deltaTime);

            perfectText.text = Math.Round(perfects, 0).ToString();

            goodText.text = Math.Round(goods, 0).ToString();

            missText.text = Math.Round(misses, 0).ToString();

            accText.text = string.Format("{0:0.00}%", accuracy);
        }

        if(started == true) {
            // While paused, the method returns here, so the timeline, time and the text fields
            // below stay unchanged and the restart key is not read.
            if(pauseManager != null && pauseManager.paused == true) {
                return;
            }

            // Moving left at scrollSpeed brings each key to the timeline's starting x at the time
            // offset SpawnInputs gave it.
            timeLine.Translate(-Vector3.right * scrollSpeed * Time.deltaTime);

            time += Time.deltaTime;
        }

        if(mapNameText.text != mapName) {
            mapNameText.text = mapName;
        }

        if(mapInfo != null) {
            artistNameText.text = mapInfo.songInfo.artist + " - " + mapInfo.songInfo.title;
        }

        timeText.text = Math.Round(time, 2).ToString();

        // test  
        if(UnityEngine.Input.GetKeyDown(KeyCode.BackQuote) && triggeredEnd == false && transitioning == false) {
            transitioning = true;

            StartCoroutine(RestartCo());
        }
    }

    /// <summary>
    /// Shows and fades in the black panel, waits 0.5 s of scaled time, then reloads the active
    /// scene by build index.
    /// </summary>
    IEnumerator RestartCo() {
        blackPanel.SetActive(true);
        blackPanel.GetComponent<Animator>().SetTrigger("In");
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Polls every 0.1 s of real time. Mouse movement resets the countdown and shows the cursor;
    /// otherwise the countdown drops by the last frame's deltaTime. The cursor is hidden at zero
    /// unless the game is paused, the player has died or the end screen is open.
    /// </summary>
    IEnumerator CursorVisCo() {
        yield return new WaitForSecondsRealtime(0.1f);

        if(UnityEngine.Input.GetAxis("Mouse X") != 0 || UnityEngine.Input.GetAxis("Mouse Y") != 0) {
            untilMouseInvis = 0.035f;

            SetCursorVisiblity(true);
        } else {
            untilMouseInvis -= Time.deltaTime;

            if(untilMouseInvis <= 0f && pauseManager.paused == false && inputManager.died == false && triggeredEnd == false) {
                SetCursorVisiblity(false);
            }
        }

        StartCoroutine(CursorVisCo());
    }

    /// <summary>
    /// Disabling the MouseCursor component stops its Update, which would otherwise turn its sprites
    /// back on every frame. With the systemCursor setting on, the OS cursor is toggled; otherwise
    /// the sprites of MouseCursor and of its first child are.
    /// </summary>
    public void SetCursorVisiblity(bool active) {
        mouse.enabled = active;

        if(FindObjectOfType<ColorManager>().userSettings.systemCursor == true) {
            Cursor.visible = active;
        } else {
            mouse.GetComponent<SpriteRenderer>().enabled = active;
            mouse.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = active;
        }   
    }

    /// <summary>
    /// Setting triggeredEnd stops both the Update check that opens this screen and the back-quote
    /// restart. The method shows the cursor and fades in the end screen's parent.
    /// </summary>
    void EndScreen() {
        triggeredEnd = true;

        SetCursorVisiblity(true);

        endScreen.parent.gameObject.SetActive(true);

        // Alpha is set to 0 at once and then faded to 1 over 0.35 s, so the screen always fades in
        // from fully transparent.
        FadeMenu(0f, endScreen.parent, 0f);
        endScreen.gameObject.GetComponent<Animator>().SetTrigger("In");
        FadeMenu(1f, endScreen.parent, 0.35f);

        if(FindObjectOfType<ColorManager>().lfm.loggedIn && FindObjectOfType<ColorManager>().userSettings.scrobble) {
            FindObjectOfType<ColorManager>().lfm.OnMapEnd();
        }
    }

    /// <summary>
    /// Cross-fades every active Graphic under parent, including one on parent itself, to alpha over
    /// time seconds, ignoring Time.timeScale.
    /// </summary>
    void FadeMenu(float alpha, Transform parent, float time) {
        Graphic[] graphics = parent.GetComponentsInChildren<Graphic>();

        foreach(var graphic in graphics)
            graphic.CrossFadeAlpha(alpha, time, true);
    }

    /// <summary>
    /// Plays the end screen's Out animation and fades its graphics and the song volume to zero. The
    /// main menu loads after 0.5 s of real time, before the 0.65 s volume fade ends.
    /// </summary>
    public void Menu() {
        if(transitioning == true) {
            return;
        }

        transitioning = true;

        endScreen.gameObject.GetComponent<Animator>().SetTrigger("Out");
    
        FadeMenu(0f, endScreen, 0.35f);

        StartCoroutine(StartFade(0.65f, 0f));

        StartCoroutine(LoadMenuCo());
    }

    /// <summary>
    /// Static, so it uses no instance state. It resets Time.timeScale to 1 before loading, because
    /// the time scale is global and pausing sets it to 0.
    /// </summary>
    internal static IEnumerator LoadMenuCo() {
        yield return new WaitForSecondsRealtime(0.5f);

        Time.timeScale = 1f;

        SceneManager.LoadScene("Main Menu");
    }

    /// <summary>
    /// Works like Menu, but the black panel fades in and RetryCo reloads the current scene by name.
    /// </summary>
    public void Retry() {
        if(transitioning == true) {
            return;
        }

        transitioning = true;

        endScreen.gameObject.GetComponent<Animator>().SetTrigger("Out");
        FadeMenu(0f, endScreen.parent, 0.35f);

        StartCoroutine(StartFade(0.65f, 0f));
        
        blackPanelAnim.SetTrigger("In");

        StartCoroutine(RetryCo());
    }

    IEnumerator RetryCo() {
        blackPanel.SetActive(true);
        blackPanel.GetComponent<Animator>().SetTrigger("In");
        yield return new WaitForSecondsRealtime(0.5f);

        Time.timeScale = 1f;

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Requests the clip from mapInfo.GetAudioURI() and decodes it as MPEG. On success, a non-null
    /// clip becomes song.clip; on failure, the log names the audio file and song.clip is cleared.
    /// The using block disposes the request in both cases.
    /// </summary>
    IEnumerator LoadAudioClip() {
        using(var www = UnityWebRequestMultimedia.GetAudioClip(mapInfo.GetAudioURI(), AudioType.MPEG)) {
            yield return www.SendWebRequest();

            if(www.result == UnityWebRequest.Result.Success) {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(www);
                if(audioClip != null) {
                    song.clip = audioClip;
                }
            } else {
                Debug.LogError("Audio clip not found: " + mapInfo.audioFileName);
                song.clip = null;
            }
        }
    }

    
    /// <summary>
    /// Wraps the loaded texture in a sprite that covers the whole texture, with its pivot at the
    /// centre, and gives it to the background renderer.
    /// </summary>
    void SetBackground() {

        Texture2D backgroundTexture = LoadTextureFromFile();

        if(backgroundTexture == null) {
            return;
        }

        Sprite backgroundSprite = Sprite.Create(backgroundTexture, new Rect(0f, 0f, backgroundTexture.width, backgroundTexture.height), Vector2.one * 0.5f);

        background.sprite = backgroundSprite;
    }

    /// <summary>
    /// Reads the map's background file when it exists, otherwise the background of the user's
    /// theme. The 2×2 texture is a placeholder that LoadImage resizes to the decoded image.
    /// </summary>
    private Texture2D LoadTextureFromFile() {

    byte[] rawTextureData;
        
        if(File.Exists(mapInfo.GetBackgroundPath())) {
            rawTextureData = System.IO.File.ReadAllBytes(mapInfo.GetBackgroundPath());
        } else {
            rawTextureData = File.ReadAllBytes(ThemePaths.GetBackgroundPath(ThemeManager.LoadUserThemeInfo()));
        }

        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(rawTextureData);

        return texture;
    }

    /// <summary>
    /// Loads mapInfo and its inputs for mapName; it must run before anything that reads mapInfo or
    /// inputs.
    /// </summary>
    void ReadData() {
        mapInfo = MapManager.LoadMapInfo(mapName);

        inputs = mapInfo.LoadInputs(true);

        inp.inputs = new List<SoldeNix.Input>(inputs.inputs);
    }

    /// <summary>
    /// Creates one key under timeLine per input, styled with ResourceManager's sprite and font and
    /// the colours built in Awake. It returns at once for an empty map or when meow has already
    /// reached the end of inp.inputs.
    /// </summary>
    public void SpawnInputs() {
        if(inputs.inputs.Count == 0) {
            return;
        }

        if(meow >= inp.inputs.Count) {
            return;
        }

        // The settings are loaded once per call for songOffset, which shifts every key by the same
        // time.
        UserSettings settings = SettingsManager.LoadUserSettingsOrDefault();

        for(int i = 0; i < inputs.inputs.Count; i++) {
            GameObject key = Instantiate(keyPrefab, timeLine);

            KeyAnimations keyAnim = key.GetComponent<KeyAnimations>();

            keyAnim.noteImage.sprite = rm.noteSprite;
            keyAnim.noteText.font = rm.noteFont;

            keyAnim.noteImage.color = noteColor;
            keyAnim.noteText.color = noteTextColor;
            keyAnim.noteImage2.color = noteTextColor;
            keyAnim.gradientImage.color = gradientColor;

            // Check if it is a letter or other special key, and if so, change the note sprite and display the icon
            if(inp.inputs[meow].key.Length > 1) {
                key.transform.GetChild(2).GetComponent<Image>().enabled = true;
                key.transform.GetChild(1).gameObject.SetActive(false);

                if(inp.inputs[meow].key == "Return") {
                    key.transform.GetChild(2).GetComponent<Image>().sprite = enterSprite;
                }
                if(inp.inputs[meow].key == "Space") {
                    key.transform.GetChild(2).GetComponent<Image>().sprite = spaceSprite;
                }
                if(inp.inputs[meow].key == "Caps Lock") {
                    key.transform.GetChild(2).GetComponent<Image>().sprite = capsLockSprite;
                }
                if(inp.inputs[meow].key == "Any") {
                    key.transform.GetChild(2).GetComponent<Image>().sprite = anySprite;
                }
            }

            keyAnim.noteText.text = inp.inputs[meow].key;

            // The x offset is (input time − songOffset) × scrollSpeed: an input at 2 s, with a 0.1
            // s offset and speed 5, sits 9.5 units right of the timeline's x.
            float keyPosX = (inp.inputs[meow].time + settings.songOffset * -1f) * scrollSpeed;

            float timelinePos = timeLine.position.x;

            float tempPos = timelinePos + keyPosX;

            key.transform.position = new Vector3(tempPos, 0f, 0f);

            meow++;
        }
    }

    /// <summary>
    /// Ramps the song volume linearly from its current value to targetVolume over duration seconds
    /// of scaled time: going from 1 to 0 over 0.65 s, the volume is 0.5 after 0.325 s.
    /// </summary>
    IEnumerator StartFade(float duration, float targetVolume) {
        
        float currentTime = 0f;
        float start = song.volume;
        
        while(currentTime < duration) {
            currentTime += Time.deltaTime;

            song.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
    }

    /// <summary>
    /// Parses the first six characters as hex RRGGBB, so FF8000 gives 255, 128, 0. A shorter string
    /// makes Substring throw, and non-hex digits make Convert.ToByte throw.
    /// </summary>
    Color32 GetColor(string colorName, int alpha) {
        byte r = System.Convert.ToByte(colorName.Substring(0, 2), 16);
        byte g = System.Convert.ToByte(colorName.Substring(2, 2), 16);
        byte b = System.Convert.ToByte(colorName.Substring(4, 2), 16);

        return new Color32(r, g, b, (byte)alpha);
    }
}
