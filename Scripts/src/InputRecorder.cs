/*
 * Runs a map editor for key-timing maps. It lists the maps on disk, builds new maps from form
 * fields and chosen files, and in the editor records key presses against a running clock into a
 * list of inputs that are drawn as key objects on a scrolling timeline. Update drives everything
 * each frame: it advances recording or playback, refreshes the map list, and lets the user scrub
 * the start time with the slider, the wheel or the arrow keys while idle. The shared state is
 * `time`, `mapInfo`, `inputs` and the parallel `inputsToSpawn` flags. ReadData reloads that state
 * from disk after each save, and EnterEditor must run with `mapName` set before recording or
 * playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Cinemachine;
using AnotherFileBrowser.Windows;

public class InputRecorder : MonoBehaviour
{
    [Header("Meow1")]
    public string mapName;
    /// <summary>
    /// Names of the maps found on disk; replaced by OnChanged and compared by count in
    /// UpdateMapList.
    /// </summary>
    private List<string> mapNames;
    public SoldeNix.MapInfo mapInfo;
    public SoldeNix.Inputs inputs;

    [Header("Meow2")]
    public Transform timeLine;
    public GameObject keyPrefab;
    public Transform bpmTickTimeline;
    public GameObject bpmTick;
    public float bonusHitTime;
    public GameObject mapContentPrefab;
    public Transform mapContentHolder;
    public TMP_Text mapNameText;
    public TMP_Text artistNameText;
    public TMP_Text timeText;

    [Header("Meow3")]
    public AudioSource song;
    public SpriteRenderer background;
    private Sprite defaultBackground;
    public TMP_Text recordButtonText;
    public TMP_Text playButtonText;
    public GameObject createButton;
    public GameObject noMapsText;
    public TMP_InputField newMapNameText, newMapperText, newMapSongText, newMapArtistText, newMapAlbumText, newMapBpmText,
        newMapBpmMultiplierText;
    public string audioPath;
    public TMP_Text audioFileName;
    public string backgroundPath;
    public TMP_Text backgroundFileName;
    public GameObject mapSelectionPanel;

    public GameObject[] gameplayElements;

    private float timeLineSpawnPos;

    public float scrollSpeed = 5;

    public bool recording;
    public bool playing;
    public float time;

    public Slider startTimeSlider;
    public TMP_Text startTimeText;

    public GameObject backButton;

    public CinemachineVirtualCamera cam;

    /// <summary>
    /// Eased copy of the slider value, so the idle timeline glides toward a new start time instead
    /// of jumping.
    /// </summary>
    private float smoothTimelinePos;

    public Sprite enterSprite, spaceSprite, capsLockSprite, anySprite;

    /// <summary>
    /// One flag per entry in `inputs.inputs`, matched by index; true means SpawnInputs still has to
    /// create its key object.
    /// </summary>
    public List<bool> inputsToSpawn;

    public UnityEvent resetMapEvent;
    public UnityEvent cancelEvent;

    public CallFunctionWithKey backButtonEditor, backButtonMaps;

    private bool inEditor;

    /// <summary>
    /// Scrub step in seconds, set in EnterEditor to one beat tick, or to 0.1 when the map has no
    /// positive bpm.
    /// </summary>
    private float tpTick;

    /// <summary>
    /// Number of beat ticks that fit in the loaded song; 0 when the audio failed to load.
    /// </summary>
    private int tpTickToSpawn;

    private FileSystemWatcher fileSystemWatcher;
    /// <summary>
    /// Pending deactivation coroutine per panel, kept so OpenPanel can cancel a close that has not
    /// finished.
    /// </summary>
    private readonly Dictionary<GameObject, Coroutine> panelClosings = new();

    /// <summary>
    /// While true, the recording, play, exit and scrubbing hotkeys are ignored.
    /// </summary>
    [HideInInspector]
    public bool editingKey;
    /// <summary>
    /// Seconds an arrow or A/D key has been held since the last repeated step.
    /// </summary>
    private float keyHoldTime;

    /// <summary>
    /// True when caps lock is on or shift is held; recorded letters then keep their upper case.
    /// </summary>
    [HideInInspector]
    public bool capsLockEnabled;

    void Start()
    {
        // The list and the watcher are set up first, so UpdateMapList has names from the first
        // frame on.
        mapNames = SoldeNix.MapManager.GetMapNames().ToList();
        timeLineSpawnPos = timeLine.position.x;
        CreateFileWatcher(SoldeNix.MapPaths.GetMapsFolderPath());
        defaultBackground = background.sprite;
        // The shared scroll speed is taken from ColorManager, so keys placed here line up with the
        // other views that use it.
        scrollSpeed = FindObjectOfType<ColorManager>().scrollSpeed;
        ResourceManager rm = ResourceManager.instance;
        // Each resource sprite replaces the inspector default only when it is assigned.
        if(rm.spaceSprite) spaceSprite = rm.spaceSprite;
        if(rm.enterSprite) enterSprite = rm.enterSprite;
        if(rm.capsLockSprite) capsLockSprite = rm.capsLockSprite;
        if(rm.anySprite) anySprite = rm.anySprite;
    }

    void Update()
    {
        // Read through Windows Forms, because Unity's input API does not report the caps lock
        // toggle state.
        capsLockEnabled = Control.IsKeyLocked(Keys.CapsLock) || (Control.ModifierKeys & Keys.Shift) != 0;
        HandleRecording();
        HandlePlaying();
        UpdateMapList();
        UpdateText();
        // Same conditions that CreateNewMap checks, so the button shows only when creating would
        // succeed.
        bool showCreateButton = !string.IsNullOrEmpty(newMapNameText.text) && !string.IsNullOrEmpty(newMapperText.text)
            && !string.IsNullOrEmpty(newMapSongText.text) && !string.IsNullOrEmpty(newMapArtistText.text)
            && !SoldeNix.MapManager.MapExists(newMapNameText.text) && File.Exists(audioPath);
        createButton.SetActive(showCreateButton);
        noMapsText.SetActive(mapContentHolder.childCount == 0);

        // One wheel notch moves the slider by one tick; holding left Alt blocks this.
        if(!Input.GetKey(KeyCode.LeftAlt))
            startTimeSlider.value += Input.mouseScrollDelta.y * tpTick;
        if(!playing && !recording)
        {
          // With the rate of 10 per second at 60 fps, each frame closes about a sixth of the gap
          // to the slider value.
          smoothTimelinePos = Mathf.Lerp(smoothTimelinePos, startTimeSlider.value, 10f * Time.deltaTime);
          // The start time sits at world x = -4.5. Example: scrollSpeed 5 and start time 2 put the
          // timeline at -14.5, so a key placed 2 s in lands on -4.5.
          timeLine.position = new Vector3(-scrollSpeed * smoothTimelinePos - 4.5f, 0f, 0f);
          bpmTickTimeline.position = new Vector3(-scrollSpeed * smoothTimelinePos - 4.5f, 0f, 0f);

          // Left Ctrl is kept for placing keys below, so it turns off arrow scrubbing.
          if(!editingKey && !Input.GetKey(KeyCode.LeftControl) && inEditor)
          {
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            {
              // Holding either direction adds to one shared timer; every 0.1 s of holding steps
              // one tick and resets the timer.
              keyHoldTime += Time.deltaTime;
              if(keyHoldTime > 0.1f)
              {
                startTimeSlider.value -= tpTick;
                keyHoldTime = 0f;
              }
            } if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            {
              keyHoldTime += Time.deltaTime;
              if(keyHoldTime > 0.1f)
              {
                startTimeSlider.value += tpTick;
                keyHoldTime = 0f;
              }
            }
            if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.D))
                keyHoldTime = 0f;
            // The press itself also steps once, so a tap moves one tick without waiting for the
            // repeat delay.
            if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) startTimeSlider.value -= tpTick;
            if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) startTimeSlider.value += tpTick;
          }
          // With Ctrl held, each pressed letter or special key is placed at the current start time
          // and saved at once.
          if(!editingKey && Input.GetKey(KeyCode.LeftControl) && inEditor)
          {
            foreach (KeyCode kcode in System.Enum.GetValues(typeof(KeyCode)))
            {
                SpawnKey(kcode, true, capsLockEnabled);
            }
          }
        }
    }

    public void SetStartTime(float startTime)
    {
        // The start time is frozen while the clock runs, since it is the point both modes go back
        // to when they stop.
        if (recording || playing)
        {
            return;
        }

        time = startTime;
        // Moving the song as well makes the next Play start from the same point as `time`.
        song.time = startTime;

        startTimeText.text = "Start Time: " + Math.Round(time, 2);

        // Resets the hold repeat so a jump of the slider does not also cause a repeated step.
        keyHoldTime = 0f;
    }

    public void OnZoomChange(float zoom)
    {
        cam.m_Lens.OrthographicSize = zoom;
    }

    private void HandleRecording()
    {
        // A null or empty map name stops recording, so nothing is recorded after ExitEditor clears
        // it.
        if (!recording || string.IsNullOrEmpty(mapName))
        {
            return;
        }
        // The timeline moves left at scrollSpeed units per second, so a key fixed on it passes x =
        // -4.5 when `time` reaches its recorded time.
        timeLine.Translate(-Vector3.right * scrollSpeed * Time.deltaTime);
        bpmTickTimeline.Translate(-Vector3.right * scrollSpeed * Time.deltaTime);
        // The clock is advanced by frame time, not read back from the AudioSource.
        time += Time.deltaTime;
        // Every KeyCode is checked each frame; SpawnKey drops all but the ones it accepts.
        foreach (KeyCode kcode in System.Enum.GetValues(typeof(KeyCode)))
        {
            SpawnKey(kcode, false, capsLockEnabled);
        }
    }

    /// <summary>
    /// Scrolls the timeline and the clock like recording, but adds no inputs.
    /// </summary>
    private void HandlePlaying()
    {
        if (!playing)
        {
            return;
        }
        timeLine.Translate(-Vector3.right * scrollSpeed * Time.deltaTime);
        bpmTickTimeline.Translate(-Vector3.right * scrollSpeed * Time.deltaTime);
        time += Time.deltaTime;
    }

    private void SpawnKey(KeyCode key, bool save, bool upperCase)
    {
        // Keeps only keys whose enum name is one character, plus Return, Space, CapsLock and Tab.
        if (!Input.GetKeyDown(key) || (key.ToString().Length > 1 && key != KeyCode.Return && key != KeyCode.Space && key != KeyCode.CapsLock && key != KeyCode.Tab))
        {
            return;
        }
        float atTime = time;
        // With a positive bpm, the time is snapped to the nearest tick. Example: bpm 120 and
        // multiplier 4 give 60 / 480 = 0.125 s; a press at 1.30 s gives 10.4 ticks, rounded to 10,
        // stored at 1.25 s.
        if(mapInfo.songInfo.bpm > 0f)
        {
          float tpTick = 60f / ((float)mapInfo.songInfo.bpm * mapInfo.songInfo.bpmTickMultiplier);
          atTime = Mathf.RoundToInt(time / tpTick) * tpTick; // round to nearest tpTick
        }
        // A false flag keeps `inputsToSpawn` the same length as the input list; the key object is
        // made right here, so SpawnInputs must not make it again.
        inputsToSpawn.Add(false);
        string keyString = key.ToString();
        // Letters are lowercased unless caps lock or shift is active; special key names are kept
        // as they are.
        if (!upperCase && key.ToString().Length <= 1)
        {
            keyString = keyString.ToLower();
        }
        // Tab is stored as the "Any" key.
        if(key == KeyCode.Tab)
        {
            keyString = "Any";
        }
        SoldeNix.Input inputToAdd = new SoldeNix.Input()
        {
            key = keyString,
            time = atTime
        };
        inputs.inputs.Add(inputToAdd);
        GameObject keyObj = Instantiate(keyPrefab, timeLine);
        // Multi-letter keys show an icon child (index 2) in place of the text child (index 1); the
        // prefab's child order has to match these indexes.
        if (keyString.Length > 1)
        {
            keyObj.transform.GetChild(2).GetComponent<Image>().enabled = true;
            keyObj.transform.GetChild(1).gameObject.SetActive(false);
            if (key == KeyCode.Return)
            {
                keyObj.transform.GetChild(2).GetComponent<Image>().sprite = enterSprite;
            }
            if (key == KeyCode.Space)
            {
                keyObj.transform.GetChild(2).GetComponent<Image>().sprite = spaceSprite;
            }
            if (key == KeyCode.CapsLock)
            {
                keyObj.transform.GetChild(2).GetComponent<Image>().sprite = capsLockSprite;
            }
            if (key == KeyCode.Tab)
            {
                keyObj.transform.GetChild(2).GetComponent<Image>().sprite = anySprite;
            }
        }
        // Return and Space keep their text empty; every other key, including CapsLock and Any,
        // also gets its name as text.
        switch(key)
        {
          case KeyCode.Return:
          break;
          case KeyCode.Space:
          break;
          default:
            keyObj.transform.GetChild(1).gameObject.GetComponent<TMP_Text>().text = keyString;
          break;
        }
        keyObj.GetComponent<KeyAnimations>().time = atTime;
        keyObj.GetComponent<KeyAnimations>().bonusHitTime = bonusHitTime;
        // Adding the timeline's own x turns a time into a world position that stays correct
        // however far the timeline has scrolled.
        float spawnPos = timeLine.position.x + atTime * scrollSpeed;
        keyObj.transform.position = new Vector3(spawnPos, 0f, 0f);
        // Recorded keys stay in memory until recording stops. Ctrl-placed keys are saved, rated
        // and reloaded here each time.
        if (save)
        {
            mapInfo.SaveInputs(inputs);
            mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(mapInfo);
            SoldeNix.MapManager.SaveMapInfo(mapInfo);
            ReadData();
        }
    }

    private void UpdateMapList()
    {
        // The map list is compared only by count, so a change that keeps the number of maps leaves
        // the shown names unchanged.
        if (mapContentHolder.childCount == mapNames.Count)
        {
            return;
        }

        // Destroy takes effect at the end of the frame, so the child count matches the name count
        // again only from the next frame.
        foreach (Transform child in mapContentHolder)
        {
            Destroy(child.transform.gameObject);
        }

        foreach (string mapname in mapNames)
        {
            GameObject mapObj = Instantiate(mapContentPrefab, mapContentHolder);
            MapContent content = mapObj.gameObject.GetComponent<MapContent>();
            content.mapNameText.text = mapname;
        }
    }

    private void UpdateText()
    {
        if (mapNameText.text != mapName)
        {
            mapNameText.text = mapName;
        }
        // The artist line is only updated once map data has been loaded.
        if (mapInfo != null)
        {
            artistNameText.text = $"{mapInfo.songInfo.artist} - {mapInfo.songInfo.title}";
        }
        timeText.text = Math.Round(time, 2).ToString();
    }

    public void SpawnInputs()
    {
        // Returns early on an empty map, before the flag list is touched.
        if (inputs.inputs.Count == 0)
        {
            return;
        }
        float spawnPos = timeLine.position.x;
        // Flags are read by index into `inputs.inputs`, so the flag list must not be longer than
        // the input list.
        for(int i = 0; i < inputsToSpawn.Count; i++)
        {
          if(inputsToSpawn[i])
          {
            GameObject keyObj = Instantiate(keyPrefab, timeLine);
            if (inputs.inputs[i].key.Length > 1)
            {
                keyObj.transform.GetChild(2).GetComponent<Image>().enabled = true;
                keyObj.transform.GetChild(1).gameObject.SetActive(false);
                if (inputs.inputs[i].key == "Return")
                {
                    keyObj.transform.GetChild(2).GetComponent<Image>().sprite = enterSprite;
                }
                if (inputs.inputs[i].key == "Space")
                {
                    keyObj.transform.GetChild(2).GetComponent<Image>().sprite = spaceSprite;
                }
                if (inputs.inputs[i].key == "CapsLock")
                {
                    keyObj.transform.GetChild(2).GetComponent<Image>().sprite = capsLockSprite;
                }
                if (inputs.inputs[i].key == "Any")
                {
                    keyObj.transform.GetChild(2).GetComponent<Image>().sprite = anySprite;
                }
            }
            keyObj.transform.GetChild(1).gameObject.GetComponent<TMP_Text>().text = inputs.inputs[i].key;
            keyObj.GetComponent<KeyAnimations>().time = inputs.inputs[i].time;
            keyObj.GetComponent<KeyAnimations>().bonusHitTime = bonusHitTime;
            // A key is placed at its offset from the current clock. Example: the timeline at -4.5,
            // time 0, input at 3 s and speed 5 put it at 10.5.
            float timeA = inputs.inputs[i].time - time;
            float spawnPosFinal = spawnPos + timeA * scrollSpeed;
            keyObj.transform.position = new Vector3(spawnPosFinal, 0f, 0f);
          }
        }
        // Flags are cleared so a later call does not duplicate the keys just made.
        for(int i = 0; i < inputsToSpawn.Count; i++)
        {
          inputsToSpawn[i] = false;
        }
    }

    private void SpawnBpmTicks()
    {
        // Old ticks are removed first, so reloading the song does not stack tick marks.
        foreach (Transform child in bpmTickTimeline)
        {
          Destroy(child.transform.gameObject);
        }
        if(!(mapInfo.songInfo.bpm > 0f)) return;
        // Ticks start from the timeline origin that EnterEditor sets, x = -4.5, and are spaced
        // tick × speed apart, e.g. 0.125 × 5 = 0.625 units.
        float spawnPos = -4.5f;
        float tpTick = 60f / ((float)mapInfo.songInfo.bpm * mapInfo.songInfo.bpmTickMultiplier);
        for (int i = 0; i < tpTickToSpawn; i++)
        {
            GameObject keyObj = Instantiate(bpmTick, bpmTickTimeline);
            float timeA = i * tpTick;
            float spawnPosFinal = spawnPos + timeA * scrollSpeed;
            keyObj.transform.position = new Vector3(spawnPosFinal, 0f, 0f);
        }
    }

    private void CreateFileWatcher(string path)
    {
        // Only the top-level maps folder is watched; changes inside a map's own folder raise no
        // events.
        fileSystemWatcher = new FileSystemWatcher
        {
            Path = path,
            NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.DirectoryName,
        };

        fileSystemWatcher.Changed += OnChanged;
        fileSystemWatcher.Created += OnChanged;
        fileSystemWatcher.Deleted += OnChanged;

        fileSystemWatcher.EnableRaisingEvents = true;
    }

    private void OnDestroy()
    {
        fileSystemWatcher?.Dispose();
    }

    /// <summary>
    /// Any change, creation or deletion in the watched folder, including files written by
    /// ExportMap, reloads the whole name list.
    /// </summary>
    private void OnChanged(object source, FileSystemEventArgs e)
    {
        mapNames = SoldeNix.MapManager.GetMapNames().ToList();
    }

    /// <summary>
    /// Reloads map info and inputs from disk, so the in-memory state matches what was just saved.
    /// </summary>
    private void ReadData()
    {
        mapInfo = SoldeNix.MapManager.LoadMapInfo(mapName);
        inputs = mapInfo.LoadInputs(false);
        CheckForDoubleInputs();
        ChangeSliderMaxVal();
    }

    /// <summary>
    /// Drops an input whose time exactly equals the one just before it in list order, and any input
    /// that fails IsValid. Example: times 1.0, 1.0, 2.0 lose the second entry. Only neighbouring
    /// entries are compared.
    /// </summary>
    public void CheckForDoubleInputs()
    {
        List<SoldeNix.Input> inputsToRemove = new List<SoldeNix.Input>();
        SoldeNix.Input lastInput = null;
        foreach (SoldeNix.Input input in this.inputs.inputs)
        {
            if(lastInput != null)
            {
                if(input.time == lastInput.time)
                {
                    inputsToRemove.Add(input);
                }
            }
            if(!input.IsValid())
            {
                inputsToRemove.Add(input);
            }
            lastInput = input;
        }
        // The map is saved and re-rated after each removal.
        foreach(SoldeNix.Input input in inputsToRemove)
        {
            this.inputs.inputs.Remove(input);
            mapInfo.SaveInputs(this.inputs);
            mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(mapInfo);
            SoldeNix.MapManager.SaveMapInfo(mapInfo);
        }
    }

    /// <summary>
    /// The slider's range ends at the last input in list order, but never below 20 s. Example: a
    /// last input at 35.2 gives 35.2; one at 12 gives 20.
    /// </summary>
    private void ChangeSliderMaxVal()
    {
        if (inputs.inputs.Count > 0)
        {
            SoldeNix.Input lastInput = inputs.inputs[inputs.inputs.Count - 1];
            if (lastInput.time > 20) startTimeSlider.maxValue = lastInput.time;
            else startTimeSlider.maxValue = 20;
        }
        else
        {
            startTimeSlider.maxValue = 20;
        }
    }

    public void ToggleRecording(TMP_Text text)
    {
        // Ignored while a key is being edited or Ctrl is held, because Ctrl+key is used for
        // placing keys.
        if (editingKey || Input.GetKey(KeyCode.LeftControl))
        {
            return;
        }
        // Recorded inputs are appended as they happen; sorting before the save keeps the list in
        // time order.
        inputs.Sort();
        if (recording)
        {
            text.text = "Start Recording";
            song.Stop();
            mapInfo.SaveInputs(inputs);
            mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(mapInfo);
            SoldeNix.MapManager.SaveMapInfo(mapInfo);
            // SetStartTime runs before `recording` flips, while it is still true, so it returns
            // early. The next two lines set the clock and song position themselves.
            SetStartTime(startTimeSlider.value);
            time = startTimeSlider.value;
            song.time = startTimeSlider.value;
            startTimeSlider.gameObject.SetActive(true);
        }
        else
        {
            text.text = "Stop Recording";
            // The song plays from the position that SetStartTime gave it.
            song.Play();
            startTimeSlider.gameObject.SetActive(false);
        }
        recording = !recording;
        backButton.SetActive(!recording);
        timeText.gameObject.SetActive(recording);
        // The play button is hidden while recording, so only one mode can be started from the UI.
        playButtonText.gameObject.transform.parent.gameObject.SetActive(!recording);
        // The state is reloaded from disk on both start and stop; unsaved recorded inputs are only
        // kept because the stop branch saves them first.
        ReadData();
        // Any open key menu, move or single-key recording is closed, so no key editing overlaps
        // the running clock.
        KeyEditor[] keyEditors = GameObject.FindObjectsOfType<KeyEditor>();
        foreach (KeyEditor editor in keyEditors)
        {
            if (editor.menu.active)
            {
                editor.menu.SetActive(false);
            }
            if (editor.moving)
            {
                editor.CancelMoving();
            }
            if (editor.recording)
            {
                editor.CancelRecording();
            }
        }
        ChangeSliderMaxVal();
        // If playback is still on, it is stopped too, so the two modes do not run together.
        if (playing)
        {
            TogglePlayMode(playButtonText);
        }
    }

    public void TogglePlayMode(TMP_Text text)
    {
        if (editingKey || Input.GetKey(KeyCode.LeftControl))
        {
            return;
        }
        if (playing)
        {
            text.text = "Start Playing";
            song.Stop();
            // With the clock at 0, flagged keys are placed by their absolute time, the same way
            // SpawnKey places them.
            time = 0;
            SpawnInputs();
            // SetStartTime runs while `playing` is still true and returns early. The next lines
            // reset the clock and song position to the slider directly.
            SetStartTime(startTimeSlider.value);
            time = startTimeSlider.value;
            song.time = startTimeSlider.value;
            startTimeSlider.gameObject.SetActive(true);
        }
        else
        {
            text.text = "Stop Playing";
            song.Play();
            startTimeSlider.gameObject.SetActive(false);
        }
        playing = !playing;
        backButton.SetActive(!playing);
        timeText.gameObject.SetActive(playing);
        recordButtonText.gameObject.transform.parent.gameObject.SetActive(!playing);
        ReadData();
        KeyEditor[] keyEditors = GameObject.FindObjectsOfType<KeyEditor>();
        foreach (KeyEditor editor in keyEditors)
        {
            if (editor.menu.active)
            {
                editor.menu.SetActive(false);
            }
            if (editor.moving)
            {
                editor.CancelMoving();
            }
            if (editor.recording)
            {
                editor.CancelRecording();
            }
        }
        if (recording)
        {
            ToggleRecording(recordButtonText);
        }
    }

    public void ResetMapPopup()
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("Are you sure?", "Do you want to reset the map?",
          new NotificationButton[]
          {
            new NotificationButton("Yes", resetMapEvent),
            new NotificationButton("No", cancelEvent)
          }, new Vector2(700, 350));
        // The editor's back-button hotkey is turned off while the confirmation popup is open;
        // ResetMap turns it back on.
        backButtonEditor.enabled = false;
    }

    public void ResetMap()
    {
        // All key objects on the timeline are removed; beat ticks are on a separate timeline and
        // are kept.
        foreach (Transform child in timeLine)
        {
            Destroy(child.transform.gameObject);
        }
        inputs.inputs.Clear();
        mapInfo.SaveInputs(inputs);
        mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(mapInfo);
        SoldeNix.MapManager.SaveMapInfo(mapInfo);
        song.Stop();
        // The save above runs first, so stopping a recording afterwards saves only the empty list.
        if (recording)
        {
            ToggleRecording(recordButtonText);
        }
        if (playing)
        {
            TogglePlayMode(playButtonText);
        }
        backButtonEditor.enabled = true;
        editingKey = false;
    }

    public void EnterEditor()
    {
        mapSelectionPanel.SetActive(false);
        foreach (GameObject obj in gameplayElements)
        {
            obj.SetActive(true);
        }
        // The start time is reset while neither mode runs, so SetStartTime applies it.
        SetStartTime(0f);
        timeLine.position = new Vector3(-4.5f, 0f, 0f);
        bpmTickTimeline.position = new Vector3(-4.5f, 0f, 0f);
        startTimeSlider.value = 0f;
        OnZoomChange(5);
        foreach (Transform child in timeLine)
        {
            Destroy(child.transform.gameObject);
        }
        // Inputs must be loaded before the flags are rebuilt, so there is exactly one true flag
        // per input.
        ReadData();
        inputsToSpawn.Clear();
        foreach (SoldeNix.Input input in inputs.inputs)
        {
            inputsToSpawn.Add(true);
        }
        SpawnInputs();
        // The audio loads in the background; beat ticks appear only once it has loaded.
        StartCoroutine(LoadAudioClip());
        SetBackground();
        // Difficulty is recalculated and saved each time the editor opens.
        mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(mapInfo);
        SoldeNix.MapManager.SaveMapInfo(mapInfo);
        // Example: bpm 120 and multiplier 4 give a scrub step of 0.125 s.
        if(mapInfo.songInfo.bpm > 0f) tpTick = 60f / ((float)mapInfo.songInfo.bpm * mapInfo.songInfo.bpmTickMultiplier);
        else tpTick = 0.1f;
        editingKey = false;
        inEditor = true;
        FindObjectOfType<ColorManager>().rpc.OnEditorEnter(mapInfo.mapName);
    }

    public void ExitEditor()
    {
        if (editingKey)
        {
            return;
        }
        mapSelectionPanel.SetActive(true);
        foreach (GameObject obj in gameplayElements)
        {
            obj.SetActive(false);
        }
        // Clearing the name also blocks HandleRecording.
        mapName = null;
        timeLine.position = new Vector3(-4.5f, 0f, 0f);
        bpmTickTimeline.position = new Vector3(-4.5f, 0f, 0f);
        startTimeSlider.value = 0f;
        foreach (Transform child in timeLine)
        {
            Destroy(child.transform.gameObject);
        }
        // Any running mode is stopped, which also saves a recording in progress.
        if (playing)
        {
            TogglePlayMode(playButtonText);
        }
        if (recording)
        {
            ToggleRecording(recordButtonText);
        }
        editingKey = false;
        // The map's background was made in SetBackground, so it is released here.
        if (background.sprite != defaultBackground)
        {
            Destroy(background.sprite.texture);
            Destroy(background.sprite);
        }
        background.sprite = defaultBackground;
        inEditor = false;
        FindObjectOfType<ColorManager>().rpc.OnMenuEnter();
    }

    private IEnumerator LoadAudioClip()
    {
        // The map's audio URI is loaded as MPEG; the using block disposes the request after the
        // coroutine ends.
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(mapInfo.GetAudioURI(), AudioType.MPEG))
        {
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                if (clip != null)
                {
                    song.clip = clip;
                    song.clip.name = "song";
                    // With a bpm of 0 this tick is infinite, so the count below becomes 0 and no
                    // ticks are drawn.
                    float tpTick = 60f / ((float)mapInfo.songInfo.bpm * mapInfo.songInfo.bpmTickMultiplier);
                    // Example: a 180 s song with 0.125 s ticks gives 1440 tick marks.
                    tpTickToSpawn = (int)(song.clip.length / tpTick);
                    SpawnBpmTicks();
                }
            }
            else
            {
                Debug.LogError("Audio clip not found: " + mapInfo.audioFileName);
                song.clip = null;
                tpTickToSpawn = 0;
            }
        }
    }

    private void SetBackground()
    {
        Texture2D texture = LoadTextureFromFile();
        if (texture == null)
        {
            return;
        }
        // The pivot is at the centre, so the sprite is centred on the background renderer.
        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.one * 0.5f);
        background.sprite = sprite;
    }

    private Texture2D LoadTextureFromFile()
    {
        byte[] bytes;
        // Falls back to the user's theme background when the map has none on disk.
        if(File.Exists(mapInfo.GetBackgroundPath()))
          bytes = File.ReadAllBytes(mapInfo.GetBackgroundPath());
        else
          bytes = File.ReadAllBytes(DalsaVia.ThemePaths.GetBackgroundPath(DalsaVia.ThemeManager.LoadUserThemeInfo()));

        // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(bytes);
        return texture;
    }

    public void ExportMap()
    {
        // The archive is written into the watched maps folder, which makes the watcher reload the
        // map names.
        SoldeNix.MapManager.CompressMapToFile(mapInfo, SoldeNix.MapPaths.GetMapsFolderPath() + "/" + mapInfo.mapName + ".jam");
    }

    public void CreateNewMap()
    {
        if (newMapNameText.text == string.Empty || newMapperText.text == string.Empty || newMapSongText.text == string.Empty
            || newMapArtistText.text == string.Empty || SoldeNix.MapManager.MapExists(newMapNameText.text) || !File.Exists(audioPath))
        {
            return;
        }
        mapName = newMapNameText.text;
        // Invalid or empty text leaves bpm at 0, which turns off tick snapping and tick drawing
        // for the map.
        float.TryParse(newMapBpmText.text, NumberStyles.Any, CultureInfo.InvariantCulture, out float bpm);
        // Bpm is capped at 400.
        if (bpm > 400)
        {
            bpm = 400;
        }
        float.TryParse(newMapBpmMultiplierText.text, NumberStyles.Any, CultureInfo.InvariantCulture, out float bpmMultiplier);
        // The multiplier is capped at 8; 0, negative or unparsed values become 4.
        if (bpmMultiplier > 8)
        {
            bpmMultiplier = 8;
        }
        if (bpmMultiplier <= 0)
        {
            bpmMultiplier = 4;
        }
        // Each map uses the fixed file names inputs.json, audio.mp3 and background.png inside its
        // own folder.
        SoldeNix.MapInfo mapInfoNew = new SoldeNix.MapInfo()
        {
            mapName = mapName,
            mapper = newMapperText.text,
            songInfo = new SoldeNix.SongInfo()
            {
                title = newMapSongText.text,
                artist = newMapArtistText.text,
                album = newMapAlbumText.text,
                bpm = bpm,
                bpmTickMultiplier = bpmMultiplier
            },
            inputsFileName = "inputs.json",
            audioFileName = "audio.mp3",
            backgroundFileName = "background.png",
            songPreviewTime = 0
        };
        // The folders must exist before the copies below; the background is optional, the audio is
        // not.
        SoldeNix.MapPaths.CreateMapsDirectory();
        SoldeNix.MapPaths.CreateMapDirectory(mapInfoNew);
        File.Copy(audioPath, mapInfoNew.GetAudioPath());
        if (!string.IsNullOrWhiteSpace(backgroundPath))
        {
            File.Copy(backgroundPath, mapInfoNew.GetBackgroundPath());
        }
        SoldeNix.MapManager.SaveMapInfo(mapInfoNew);
        SoldeNix.Inputs inputsNew = new SoldeNix.Inputs()
        {
            inputs = new List<SoldeNix.Input>()
        };
        // An empty inputs file is written so ReadData in EnterEditor has something to load.
        mapInfoNew.SaveInputs(inputsNew);
        SoldeNix.MapManager.ValidateMap(mapName);
        EnterEditor();
    }

    private void OpenFileBrowserImage(HandleFileBrowserImageFunction func)
    {
        BrowserProperties bp = new BrowserProperties();
        bp.filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
        bp.filterIndex = 0;

        // The path is passed to the handler from the browser's callback.
        new FileBrowser().OpenFileBrowser(bp, path =>
        {
            func(path);
        });
    }

    private delegate void HandleFileBrowserImageFunction(string path);

    public void GetBgImage()
    {
        // The cursor is shown for the dialog and hidden again afterwards, unless the user has
        // chosen the system cursor.
        UnityEngine.Cursor.visible = true;
        OpenFileBrowserImage((string path) => {
            backgroundPath = path;
            backgroundFileName.text = Path.GetFileName(path);
            if(!FindObjectOfType<ColorManager>().userSettings.systemCursor) UnityEngine.Cursor.visible = false;
        });

    }

    private void OpenFileBrowserSong(HandleFileBrowserFunction func)
    {
        BrowserProperties bp = new BrowserProperties();
        // Only MP3 files can be picked, matching the MPEG type that LoadAudioClip expects.
        bp.filter = "Audio files (*.mp3) | *.mp3;";
        bp.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(bp, path =>
        {
            func(path);
        });
    }

    private delegate void HandleFileBrowserFunction(string path);

    public void GetAudio()
    {
        UnityEngine.Cursor.visible = true;
        OpenFileBrowserSong((string path) => {
            audioPath = path;
            audioFileName.text = Path.GetFileName(path);
            if(!FindObjectOfType<ColorManager>().userSettings.systemCursor) UnityEngine.Cursor.visible = false;
        });
    }

    /// <summary>
    /// Clears the new-map form. Without a new audio path the create button stays hidden.
    /// </summary>
    public void ResetAllPathStrings()
    {
        backgroundPath = string.Empty;
        backgroundFileName.text = "File not selected.";
        audioPath = string.Empty;
        audioFileName.text = "File not selected.";

        newMapNameText.text = string.Empty;
        newMapperText.text = string.Empty;
        newMapSongText.text = string.Empty;
        newMapArtistText.text = string.Empty;
        newMapAlbumText.text = string.Empty;
        newMapBpmText.text = string.Empty;
        newMapBpmMultiplierText.text = string.Empty;
    }

    public void OpenPanel(GameObject panel)
    {
        // Alpha is set to 0 at once, so the panel fades in from transparent even if a close had
        // left it partly visible.
        FadeMenu(0f, panel.transform, 0f);
        // A close still waiting to turn the panel off is cancelled.
        if (panelClosings.TryGetValue(panel, out Coroutine closing)) StopCoroutine(closing);
        panel.SetActive(true);
        FadeMenu(1f, panel.transform, 0.05f);
    }

    public void ClosePanel(GameObject panel)
    {
        // The panel starts from full alpha and is activated, so the fade-out is visible before the
        // delayed deactivation.
        FadeMenu(1f, panel.transform, 0f);
        panel.SetActive(true);
        FadeMenu(0f, panel.transform, 0.05f);
        // Stored so that reopening within the 0.05 s cancels this deactivation.
        panelClosings[panel] = StartCoroutine(PanelDisabling());
        IEnumerator PanelDisabling()
        {
            yield return new WaitForSeconds(0.05f);
            panel.SetActive(false);
        }
    }

    /// <summary>
    /// CrossFadeAlpha is told to ignore the time scale, so fades also finish while the game's time
    /// scale is 0.
    /// </summary>
    private void FadeMenu(float alpha, Transform t, float time)
    {
        foreach (Graphic g in t.GetComponentsInChildren<Graphic>())
        {
            g.CrossFadeAlpha(alpha, time, true);
        }
    }
}
