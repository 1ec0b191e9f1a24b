/*
 * A song-list entry for one map. Awake loads the map's info by name and fills in its texts and
 * difficulty colour, and Start streams the audio and the background image from disk. Selecting it
 * clears the selected state of every SongContent, passes this map to MapListManager, and fades in
 * a preview. It tints the entry with ColorManager's hex button colour and starts two coroutines
 * that restart themselves and trigger the list background's animator on the beat. The selected
 * flag and the smallTick and bigTick handles are the state that SelectMap, OnEnable and the tick
 * coroutines share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SoldeNix;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using System.IO;

public class SongContent : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public string mapName;
    public GameObject selectImage;
    public Image mapImage;
    public Image background;
    public TMP_Text mapNameText;
    public TMP_Text artistText;
    public TMP_Text difficultyText;
    public Image difficultyImage;
    private MapInfo mapInfo;
    private ColorManager colorMan;
    private Image img;
    [HideInInspector]public bool selected;
    [HideInInspector]public bool loaded;
    public AudioSource song;

    /// <summary>
    /// Indexed by the difficulty bands in SetDifficultyColor, from unranked at 0 to extreme at 5.
    /// </summary>
    private Color[] diffColors = new Color[]
    { 
        new Color32(255, 255, 255, 255), //UNRANKED
        new Color32(88, 255, 148, 255), //EASY
        new Color32(62, 255, 255, 255), //NORMAL
        new Color32(255, 226, 61, 255), //HARD
        new Color32(61, 144, 255, 255), //INSANE
        new Color32(175, 61, 255, 255)  //EXTREME
    };

    public PlayRandomSound selectSound;
    public PlayRandomSound hoverSound;

    /// <summary>
    /// Each tick coroutine stores the next one it starts into these handles, so stopping the stored
    /// handle ends its whole chain.
    /// </summary>
    private Coroutine smallTick, bigTick;

    private void Awake()
    {
        img = GetComponent<Image>();
        colorMan = FindObjectOfType<ColorManager>();

        // An empty mapName leaves mapInfo null: Start then loads nothing and SelectMap returns at
        // once.
        if (string.IsNullOrEmpty(mapName))
        {
            return;
        }
        mapInfo = MapManager.LoadMapInfo(mapName);

        mapNameText.text = mapName;
        artistText.text = $"{mapInfo.songInfo.artist} - {mapInfo.songInfo.title}";
        // Math.Round with zero digits rounds halves to even, so 6.5 shows as 6 and 7.5 as 8.
        difficultyText.text = Math.Round(mapInfo.difficulty,0).ToString();

        SetDifficultyColor();
    }

    void Start()
    {
        if (string.IsNullOrEmpty(mapName))
        {
            return;
        }
        StartCoroutine(LoadAudioClip());
        // With no background file, ColorManager's default background sprite is used instead.
        if (File.Exists(mapInfo.GetBackgroundPath()))
        {
            StartCoroutine(GetAndSetImage(mapInfo.GetBackgroundPath()));
        }
        else
        {
            background.sprite = FindObjectOfType<ColorManager>().background;
        }
    }

    public void SelectMap(){
        if (selected || mapInfo == null)
        {
            return;
        }
        // The loop includes this entry: its volume is set to 0 and its song stopped, so the fade
        // below starts from silence, and its grey tint is replaced further down.
        foreach (SongContent song in FindObjectsOfType<SongContent>())
        {
            song.selected = false;
            song.selectImage.SetActive(false);
            song.song.volume = 0f;
            song.song.Stop();
            song.gameObject.GetComponent<Animator>().SetBool("Selected", false);
            song.gameObject.GetComponent<Image>().color = new Color32(0,0,0,120);
        }
        GetComponent<Animator>().SetBool("Selected", true);
        selected = true;
        FindObjectOfType<MapListManager>().mapImage.sprite = background.sprite;
        FindObjectOfType<MapListManager>().StartSpriteSwap(background.sprite);
        FindObjectOfType<MapListManager>().UpdateMapInfo(mapName);
        selectImage.SetActive(true);
        // The preview starts at the map's preview time and fades from 0 to 0.25 volume over one
        // second, because StartFade takes the duration first and the target second.
        song.time = mapInfo.songPreviewTime;
        StartCoroutine(StartFade(1f, .25f));
        song.Play();
        FindObjectOfType<MapListManager>().vSc.GetComponent<VisualizerScript>().UpdateAudioClip();
        // buttonColor is read as six hex digits in pairs, for example "FF8000" gives 255, 128, 0.
        // Convert.ToByte throws on non-hex text, and Substring throws if the string is shorter
        // than six characters.
        byte red = Convert.ToByte(selected ? colorMan.buttonColor.Substring(0, 2) : "00", 16);
        byte green = Convert.ToByte(selected ? colorMan.buttonColor.Substring(2, 2) : "00", 16);
        byte blue = Convert.ToByte(selected ? colorMan.buttonColor.Substring(4, 2) : "00", 16);
        Color32 color32 = new Color32(red, green, blue, 190);
        img.color = color32;
        // The running beat chains are stopped through their handles, which each tick renews.
        if (smallTick != null) StopCoroutine(smallTick);
        if (bigTick != null) StopCoroutine(bigTick);
        // bpm is nullable, and a null bpm compares as not greater than 0, so maps without a tempo
        // start no tick chains.
        if (mapInfo.songInfo.bpm > 0)
        {
            smallTick = StartCoroutine(UntilSmallTick());
            bigTick = StartCoroutine(UntilBigTick());
        }
    }

    /// <summary>
    /// Bands are: below 1 unranked, 1–3 easy, above 3 to 5 normal, above 5 to 7 hard, above 7 to 9
    /// insane, above 9 extreme; for example 4.2 picks index 2.
    /// </summary>
    private void SetDifficultyColor()
    {
        if(mapInfo.difficulty <1 )
        {
            difficultyImage.color = diffColors[0];
        }
        else if (mapInfo.difficulty <= 3)
        {
            difficultyImage.color = diffColors[1];
        }
        else if (mapInfo.difficulty <= 5)
        {
            difficultyImage.color = diffColors[2];
        }
        else if (mapInfo.difficulty <= 7)
        {
            difficultyImage.color = diffColors[3];
        }
        else if (mapInfo.difficulty <= 9)
        {
            difficultyImage.color = diffColors[4];
        }
        else
        {
            difficultyImage.color = diffColors[5];
        }
    }

    IEnumerator GetAndSetImage(string path)
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture($"file://{path}");
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(request);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * .5f);
            background.sprite = sprite;
        }
    }

    /// <summary>
    /// Streams an MPEG clip from the map's audio URI. loaded turns true only when the request
    /// succeeds and returns a clip, and a failed request clears song.clip.
    /// </summary>
    IEnumerator LoadAudioClip(){
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(mapInfo.GetAudioURI(), AudioType.MPEG))
        {
            ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = true;

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                AudioClip clip = ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
                if (clip != null) {
                    song.clip = clip;
                    song.clip.name = "song";
                    loaded = true;
                }
            }
            else
            {
                Debug.LogError($"Audio clip not found: {mapInfo.audioFileName}");
                song.clip = null;
            }
        }
    }

    /// <summary>
    /// Awake has already set mapInfo when this first runs, so an entry that starts unselected only
    /// gets its grey tint here. A selected entry that is enabled again restarts its fade, playback
    /// and beat ticks; StopAllCoroutines also ends any audio or image load that is still running.
    /// </summary>
    void OnEnable()
    {
        if (mapInfo != null && !File.Exists(mapInfo.GetBackgroundPath()))
        {
            Sprite sprite = FindObjectOfType<ColorManager>().background;
            background.sprite = sprite;
            if (selected)
            {
                FindObjectOfType<MapListManager>().mapImage.sprite = sprite;
                FindObjectOfType<MapListManager>().StartSpriteSwap(sprite);
            }
        }
        if (selected)
        {
            byte red = Convert.ToByte(selected ? colorMan.buttonColor.Substring(0, 2) : "00", 16);
            byte green = Convert.ToByte(selected ? colorMan.buttonColor.Substring(2, 2) : "00", 16);
            byte blue = Convert.ToByte(selected ? colorMan.buttonColor.Substring(4, 2) : "00", 16);
            Color32 color32 = new Color32(red, green, blue, 190);
            img.color = color32;
            GetComponent<Animator>().SetBool("Selected", true);
            song.volume = 0f;
            StopAllCoroutines();
            StartCoroutine(StartFade(1f, .25f)); 
            song.Play();
            FindObjectOfType<MapListManager>().vSc.GetComponent<VisualizerScript>().UpdateAudioClip();
            if (smallTick != null) StopCoroutine(smallTick);
            if (bigTick != null) StopCoroutine(bigTick);
            if (mapInfo.songInfo.bpm > 0)
            {
                smallTick = StartCoroutine(UntilSmallTick());
                bigTick = StartCoroutine(UntilBigTick());
            }
        }
        else
        {
            GetComponent<Animator>().SetBool("Selected", false);
            img.color = new Color32(0, 0, 0, 120);
        }
    }
    
    /// <summary>
    /// Stops every coroutine on this entry, including the beat chains, then lowers the volume to 0
    /// over half a second without stopping the song.
    /// </summary>
    public void FadeToZero()
    {
        StopAllCoroutines();
        StartCoroutine(StartFade(.5f, 0));
    }
    /// <summary>
    /// Lerp clamps its fraction, so the last frame lands exactly on the target: from 0 toward 0.25
    /// over 1 s, the volume is 0.125 at half a second. A duration of 0 leaves the volume unchanged.
    /// </summary>
    IEnumerator StartFade(float duration, float targetVolume)
    {
        float currentTime = 0;
        float start = song.volume;
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            song.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// The select sound plays on every press, even when SelectMap returns early because the entry
    /// is already selected.
    /// </summary>
    public void OnPointerDown(PointerEventData pointerEventData)
    {
        SelectMap();
        selectSound.PlaySound();
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        // Hover and exit animations run only for unselected entries, so a selected entry keeps its
        // Selected animation.
        if (!selected) {
            hoverSound.PlaySound();
            GetComponent<Animator>().SetTrigger("Highlighted");
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if(!selected){
             GetComponent<Animator>().SetTrigger("Normal");
        }
    }

    /// <summary>
    /// Waits one subdivided beat in real time, 60 / (bpm * multiplier): 120 bpm with multiplier 2
    /// gives 0.25 s. It then chains itself, and the chain ends at the first wait after the entry is
    /// deselected.
    /// </summary>
    IEnumerator UntilSmallTick()
    {
        if (mapInfo.songInfo.bpm > 0 && selected)
        {
            float bpm = mapInfo.songInfo.bpm.Value;
            float multi = mapInfo.songInfo.bpmTickMultiplier;
            
            yield return new WaitForSecondsRealtime(60 / (bpm * multi));
            
            if (FindObjectOfType<ColorManager>().backgroundShake){
                FindObjectOfType<MapListManager>().mapBackground.GetComponent<Animator>().SetTrigger("Small");
            }
            smallTick = StartCoroutine(UntilSmallTick());
        }
    }
    /// <summary>
    /// Waits one full beat in real time, 60 / bpm: 120 bpm gives 0.5 s. It then triggers "Big" if
    /// shaking is on and chains itself while the entry stays selected.
    /// </summary>
    IEnumerator UntilBigTick()
    {
        if (mapInfo.songInfo.bpm > 0 && selected)
        {
            float bpm = mapInfo.songInfo.bpm.Value;
            
            yield return new WaitForSecondsRealtime(60 / bpm);
            
            if (FindObjectOfType<ColorManager>().backgroundShake){
                FindObjectOfType<MapListManager>().mapBackground.GetComponent<Animator>().SetTrigger("Big");
            }
            bigTick = StartCoroutine(UntilBigTick());
        }
    }
}
