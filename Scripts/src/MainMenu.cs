/*
 * Runs the main menu. It picks a random menu song from the ResourceManager list and plays it, then
 * blinks an underscore image and pulses the background on each beat. It also moves between the
 * menu, play, settings and credits panels. Each navigation method checks the transitioning flag
 * and fades out graphics. It then starts a LateEnable coroutine that waits, swaps which panels are
 * active and fades the new one in, or loads a scene or quits. At start it fills profile-picture
 * RawImages from the web and fetches the newest version string, showing a popup when it differs
 * from Application.version.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MainMenu : MonoBehaviour
{
    public Transform playPanel;
    public Transform menuPanel;
    public Transform creditsPanel;
    public Transform settingsPanel;
    public Animator transitionAnim;
    public Animator blackPanelAnim;
    /// <summary>
    /// Blocks every navigation method while a transition runs. Each LateEnable coroutine sets it
    /// first; LateEnable, 3, 4 and 5 clear it after their second wait.
    /// </summary>
    private bool transitioning = false;

    /// <summary>
    /// Each LateEnable waits twice this value. The default 0.15 gives 0.3 s before the panel swap
    /// and 0.3 s more before input is accepted again.
    /// </summary>
    public float transitionTime = 0.15f;

    public AudioSource song;
    /// <summary>
    /// Captured in Awake before any fade. Menu fades back to it after other screens faded the music
    /// to zero.
    /// </summary>
    private float defaultVolume;

    public UnityEngine.Events.UnityEvent discardChangesEvent;
    public UnityEngine.Events.UnityEvent applyEvent;
    public UnityEngine.Events.UnityEvent cancelEvent;
    public UnityEngine.Events.UnityEvent quitEvent;
    public UnityEngine.Events.UnityEvent newVersionEvent;

    public RawImage[] evPfp;
    public RawImage[] waffPfp;

    /// <summary>
    /// Seconds counted since the last beat; Update resets it to 0 when a beat fires.
    /// </summary>
    float time;
    /// <summary>
    /// Nullable and read from the theme info. While it is null, `time &gt; 60 / bpm` is false, so
    /// no beat fires.
    /// </summary>
    public float? bpm;
    public Animator backgroundAnim;
    public TMP_Text versionText;

    /// <summary>
    /// Makes OnMenuEnter run once, on the first frame where ColorManager's rpc is non-null.
    /// </summary>
    private bool calledOnMenu;

    public Image underScore;

    bool loadedSong;
    
    ResourceManager rm;
    /// <summary>
    /// One index used for both rm.menuSongs and the theme's menuSongs, so a clip and its bpm come
    /// from the same slot.
    /// </summary>
    int rand;

    private void Awake()
    {
        // Read before Menu runs, because Menu starts a fade toward this value.
        defaultVolume = song.volume;
        Menu();
        
        // Resets the time scale so Time.deltaTime and the scaled waits in the LateEnable
        // coroutines advance.
        Time.timeScale = 1;
    }

    void Start()
    {
        // One download coroutine per RawImage; all requests run at the same time.
        foreach (var ev in evPfp)
            StartCoroutine(DownloadImage("https://avatars.example/@dev-one/picture", ev));
        
        foreach (var ev in waffPfp)
            StartCoroutine(DownloadImage("https://avatars.example/@dev-two/picture", ev));

        StartCoroutine(CheckVersion());

        versionText.text = "v" + Application.version;

        rm = FindObjectOfType<ResourceManager>();

        StartCoroutine(ActuallyChangeSong());
    }

    /// <summary>
    /// Waits 0.1 s of unscaled time, then picks a song if the list has any. Random.Range with int
    /// bounds excludes the upper bound, so 3 songs give index 0, 1 or 2. On an empty list
    /// loadedSong stays false and the coroutine restarts itself, polling every 0.1 s.
    /// </summary>
    IEnumerator ActuallyChangeSong()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        if (rm.menuSongs.Count > 0)
        {
            rand = Random.Range(0, rm.menuSongs.Count);
            song.clip = rm.menuSongs[rand];
            song.Play();
            var info = DalsaVia.ThemeManager.LoadUserThemeInfo();
            bpm = info.resourceOverride.audioOverride.menuSongs[rand].bpm;
            loadedSong = true;
        }
        if (!loadedSong)
            StartCoroutine(ActuallyChangeSong());
    }

    void Update()
    {
        if (!calledOnMenu && FindObjectOfType<ColorManager>().rpc != null)
        {
            FindObjectOfType<ColorManager>().rpc.OnMenuEnter();
            calledOnMenu = true;
        }
        if (loadedSong)
        {
            time += Time.deltaTime;

            // 60 / bpm is seconds per beat. At 120 bpm the period is 0.5 s, so the toggle fires
            // about twice a second.
            if (time > 60 / bpm)
            {
                if (FindObjectOfType<ColorManager>().backgroundShake)
                {
                    backgroundAnim.SetTrigger("Beat");
                }
                // The underscore and its first child Image are shown on alternate beats.
                underScore.enabled = !underScore.enabled;
                underScore.transform.GetChild(0).GetComponent<Image>().enabled = underScore.enabled;
                
                // Fetched again on each beat so a reloaded song list is noticed.
                rm = FindObjectOfType<ResourceManager>();
                // The bounds test comes first, and || short-circuits, so menuSongs[rand] is only
                // indexed while rand is in range. A clip that no longer matches the slot also
                // counts as a changed list. An empty list, while a reload refills it, keeps the
                // current song.
                if (rm.menuSongs.Count > 0 && (rand + 1 > rm.menuSongs.Count 
                    || rm.menuSongs[rand] == null
                    || song.clip != rm.menuSongs[rand]))
                {
                    loadedSong = false;
                    // With more than one song, Random.Range may return the old index, which
                    // restarts the same slot.
                    if (rm.menuSongs.Count <= 1)
                        rand = 0;
                    else
                        rand = Random.Range(0, rm.menuSongs.Count);
                    
                    song.clip = rm.menuSongs[rand];
                    song.Play();
                    var info = DalsaVia.ThemeManager.LoadUserThemeInfo();
                    bpm = info.resourceOverride.audioOverride.menuSongs[rand].bpm;
                    loadedSong = true;
                }
                
                // Reset to 0 rather than reduced by the period, so the part of the frame past the
                // beat is dropped.
                time = 0;
            }
        }
    }

    /// <summary>
    /// Compares the raw response text with Application.version, so any difference in the text shows
    /// the popup. A failed request is only logged.
    /// </summary>
    IEnumerator CheckVersion()
    {
        UnityWebRequest www = UnityWebRequest.Get("https://updates.example/version");
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Couldn't check version (" + www.error + ")");
        }
        else
        {
            if (Application.version != www.downloadHandler.text)
            {
                PopupNewVersion(www.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// "Yes" invokes newVersionEvent. "No" gets a fresh empty UnityEvent with no listeners.
    /// </summary>
    public void PopupNewVersion(string newVersionNumber)
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("New version available.", "There's a newer version available for download.\n\n" +
                                                                                    "You are on v" + Application.version + "\n" +
                                                                                    " Newest is v" + newVersionNumber + "\n\n" + 
                                                                                    "Do you want to download the new version now?",
            new NotificationButton[]
            {
                new NotificationButton("Yes", newVersionEvent),
                new NotificationButton("No", new UnityEngine.Events.UnityEvent())
            }, new Vector2(700, 650));
    }
    
    public void Play()
    {
        if (transitioning)
            return;
        // Fades the music to silence over 0.5 s while the menu graphics fade out; LateEnable then
        // shows the play panel.
        StartCoroutine(StartFade(0.5f, 0));
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, menuPanel, transitionTime);
        StartCoroutine(LateEnable());
    }

    public void MapEditor()
    {
        if (transitioning)
            return;
        // Same fade-out as Play, but LateEnable2 loads the Map Editor scene instead of swapping
        // panels.
        StartCoroutine(StartFade(0.5f, 0));
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, menuPanel, transitionTime);
        StartCoroutine(LateEnable2());
    }

    public void Credits()
    {
        if (transitioning)
            return;
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, menuPanel, transitionTime);
        // Duration 0 makes the credits graphics invisible at once, so LateEnable3 can fade them in
        // from zero.
        FadeMenu(0, creditsPanel, 0);
        StartCoroutine(LateEnable3());
    }
    
    public void Settings()
    {
        if (transitioning)
            return;
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, menuPanel, transitionTime);
        // Like Credits, the settings graphics are zeroed at once so LateEnable4 fades them in from
        // zero.
        FadeMenu(0, settingsPanel, 0);
        StartCoroutine(LateEnable4());
    }

    public void Menu()
    {
        if (transitioning)
            return;

        // If the Settings apply button is active, a save prompt is shown instead of leaving the
        // page.
        if (FindObjectOfType<Settings>() != null && FindObjectOfType<Settings>().applyButton.active)
        {
            PopupApply();
            return;
        }
        
        StartCoroutine(StartFade(0.5f, defaultVolume));
        // Hides every open colour picker before leaving a sub-panel.
        foreach (var picker in FindObjectsOfType<FlexibleColorPicker>())
        {
            picker.gameObject.SetActive(false);
        }

        foreach (var song in FindObjectsOfType<SongContent>())
        {
            if (song.selected)
                song.FadeToZero();
        }
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, playPanel, transitionTime);
        FadeMenu(0, settingsPanel, transitionTime);
        FadeMenu(0, creditsPanel, transitionTime);
        // The menu graphics are set to alpha 0 at once and the other panels fade out; LateEnable5
        // then fades the menu in.
        FadeMenu(0, menuPanel, 0);
        StartCoroutine(LateEnable5());
    }
    
    public void Quit()
    {
        if (transitioning)
            return;
        StartCoroutine(StartFade(0.5f, 0));
        transitionAnim.SetTrigger("Out");
        FadeMenu(0, menuPanel, transitionTime);
        StartCoroutine(LateEnable6());
    }

    public void QuitApp()
    {
        Application.Quit();
    }

    public void PlayMap()
    {
        if (transitioning)
            return;

        // The selected map name is copied only when a MapListManager exists. Unlike Play, no music
        // or panel fade is started here.
        if (FindObjectOfType<MapListManager>() != null)
        {
            FindObjectOfType<PlayManager>().mapName = FindObjectOfType<MapListManager>().selectedMap;
        }

        foreach (var song in FindObjectsOfType<SongContent>())
        {
            if (song.selected)
                song.FadeToZero();
        }
        StartCoroutine(LateEnable7());
    }
    
    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default. The LateEnable coroutines
    /// therefore activate a panel before fading it in. The fade uses scaled time.
    /// </summary>
    private void FadeMenu(float alpha, Transform parent, float time)
    {
        var children = parent.GetComponentsInChildren<Graphic>();
        foreach (var child in children)
        {
            child.CrossFadeAlpha(alpha, time, false);
        }
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    IEnumerator DownloadImage(string mediaUrl, RawImage pfp)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(mediaUrl);
        yield return request.SendWebRequest();
        // On failure the error is logged and the image keeps its current texture.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            pfp.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
        }
    }

    /// <summary>
    /// Lerps from the volume at start toward the target. Mathf.Lerp clamps t, so overshooting
    /// duration on the last frame still lands on the target. Example: 0.5 s from 1 to 0 gives 0.5
    /// after 0.25 s.
    /// </summary>
    private IEnumerator StartFade(float duration, float targetVolume)
    {
        float currentTime = 0;
        float start = song.volume;
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            song.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
    }

    public void PopupApply()
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("Save settings?", "You have unsaved changes,\ndo you wish to save them?",
            new NotificationButton[]
        {
            new NotificationButton("Yes", applyEvent),
            new NotificationButton("No", discardChangesEvent),
            new NotificationButton("Cancel", cancelEvent),
        }, new Vector2(800, 400));
        // Disables the Settings back button once the popup is up.
        FindObjectOfType<Settings>().backButton.enabled = false;
    }

    public void PopupQuit()
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("Exit game?", "Are you sure you want to quit the game?",
            new NotificationButton[]
            {
                new NotificationButton("Yes", quitEvent),
                new NotificationButton("No", new UnityEngine.Events.UnityEvent())
            }, new Vector2(700, 360));
    }

    IEnumerator LateEnable()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        transitionAnim.SetTrigger("In");
        // The panel is activated before FadeMenu so its graphics are found. The other panels are
        // deactivated afterwards.
        playPanel.gameObject.SetActive(true);
        FadeMenu(1, playPanel, transitionTime);
        menuPanel.gameObject.SetActive(false);
        settingsPanel.gameObject.SetActive(false);
        creditsPanel.gameObject.SetActive(false);
        yield return new WaitForSeconds(transitionTime*2);
        transitioning = false;
    }
    IEnumerator LateEnable2()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        SceneManager.LoadScene("Map Editor");
        yield return new WaitForSeconds(transitionTime*2);
        transitioning = false;
    }
    IEnumerator LateEnable3()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        transitionAnim.SetTrigger("In");
        creditsPanel.gameObject.SetActive(true);
        FadeMenu(1, creditsPanel, transitionTime);
        playPanel.gameObject.SetActive(false);
        menuPanel.gameObject.SetActive(false);
        settingsPanel.gameObject.SetActive(false);
        yield return new WaitForSeconds(transitionTime*2);
        transitioning = false;
    }
    IEnumerator LateEnable4()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        transitionAnim.SetTrigger("In");
        settingsPanel.gameObject.SetActive(true);
        FadeMenu(1, settingsPanel, transitionTime);
        playPanel.gameObject.SetActive(false);
        menuPanel.gameObject.SetActive(false);
        creditsPanel.gameObject.SetActive(false);
        yield return new WaitForSeconds(transitionTime*2);
        transitioning = false;
    }
    IEnumerator LateEnable5()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        transitionAnim.SetTrigger("In");
        menuPanel.gameObject.SetActive(true);
        FadeMenu(1, menuPanel, transitionTime);
        playPanel.gameObject.SetActive(false);
        settingsPanel.gameObject.SetActive(false);
        creditsPanel.gameObject.SetActive(false);
        yield return new WaitForSeconds(transitionTime*2);
        transitioning = false;
    }

    IEnumerator LateEnable6()
    {
        transitioning = true;
        yield return new WaitForSeconds(transitionTime*2);
        Application.Quit();
    }

    /// <summary>
    /// Shows the black panel and waits 2.5 × transitionTime (0.375 s by default) before loading the
    /// Map Player scene.
    /// </summary>
    IEnumerator LateEnable7()
    {
        transitioning = true;
        blackPanelAnim.gameObject.SetActive(true);
        blackPanelAnim.SetTrigger("In");
        yield return new WaitForSeconds(transitionTime*2.5f);
        SceneManager.LoadScene("Map Player");
    }
}
