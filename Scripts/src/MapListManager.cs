/*
 * Runs the map selection screen. Start reads the map names, builds one entry per name, and polls
 * until every entry reports loaded. It then reveals the list by fading the loading panel out and
 * the beatmaps panel in, and selects a random entry. Until then, Update holds the list at zero
 * alpha. Update also copies the selected map's MapInfo into the detail texts every frame, while
 * UpdateMapInfo rebuilds the per-key input counts and the length for a chosen name. Panels and the
 * background sprite change through short alpha fades, and a new fade cancels a pending one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using DalsaVia;
using SoldeNix;

public class MapListManager : MonoBehaviour
{
    /// <summary>
    /// Filled once in Start and shrunk by DeleteMap; Update shows noMapText whenever it is empty.
    /// </summary>
    public List<string> mapNames;
    /// <summary>
    /// Whenever this is not empty, Update reads mapInfo, so UpdateMapInfo sets both together.
    /// </summary>
    public string selectedMap;
    public Image mapImage;
    public Image mapBackground;
    public TMP_Text mapNameText;
    public TMP_Text mapperText;
    public TMP_Text songText;
    public TMP_Text artistText;
    public TMP_Text albumText;
    public MapInfo mapInfo;
    public GameObject noMapText;
    public Transform mapContentHolder;
    public GameObject mapContentPrefab;
    public Dictionary<string, int> countPerInput;
    public GameObject inputTextPref;
    public Transform inputContentHolder;
    public TMP_Text lengthText;
    public UnityEvent deleteMapEvent;
    public UnityEvent cancelEvent;
    public CallFunctionWithKey backButton;

    /// <summary>
    /// Holds the running FadeToSprite so that a new swap can stop it before both write the same
    /// colour.
    /// </summary>
    private Coroutine swapCoroutine;
    /// <summary>
    /// Maps each panel to its pending PanelDisabling coroutine.
    /// </summary>
    private readonly Dictionary<GameObject, Coroutine> panelClosings = new();
    public float fadeDuration = 0.15f; // Durée du fondu

    public Transform loadingPanel;
    public Transform beatmaps;
    /// <summary>
    /// Stays false until ShowBeatmapsCo runs. Once it is true, the reveal cannot run again and
    /// LoadCo stops restarting.
    /// </summary>
    private bool loaded;

    public GameObject vSc;

    void Start()
    {
        mapNames = MapManager.GetMapNames().ToList();
        UpdateMapList();

        StartCoroutine(LoadCo());
    }

    /// <summary>
    /// Instead of looping, each pass starts a fresh copy of itself. Passes repeat about every
    /// second, or every two seconds when all entries are loaded, until loaded is set.
    /// </summary>
    IEnumerator LoadCo()
    {
        if (!loaded)
        {
            yield return new WaitForSeconds(1);
            // Stays false while no entry is active, as when the list is still hidden.
            bool allLoaded = false;
            // Stops at the first entry still loading. For example, with entries A loaded and B
            // not, allLoaded ends false and the next pass waits again.
            foreach (SongContent c in FindObjectsOfType<SongContent>())
            {
                allLoaded = c.loaded;
                if (!allLoaded) break;
            }
            if (allLoaded)
            {
                yield return new WaitForSeconds(1);
                // ShowBeatmaps sets loaded, so the restarted pass below ends.
                ShowBeatmaps();
            }
            StartCoroutine(LoadCo());
        }
    }


    void Update()
    {
        if (selectedMap != string.Empty)
        {
            // Each text is only assigned when it differs, so unchanged values are not rewritten
            // every frame.
            if (mapNameText.text != selectedMap)
            {
                mapNameText.text = selectedMap;
            }
            if (mapperText.text != mapInfo.mapper)
            {
                mapperText.text = mapInfo.mapper;
            }
            if (songText.text != mapInfo.songInfo.title)
            {
                songText.text = mapInfo.songInfo.title;
            }
            if (artistText.text != mapInfo.songInfo.artist)
            {
                artistText.text = mapInfo.songInfo.artist;
            }
            // A null or empty album shows "None"; this branch assigns the text on every frame.
            if (string.IsNullOrEmpty(mapInfo.songInfo.album))
            {
                albumText.text = "None";
            }
            else if (albumText.text != mapInfo.songInfo.album)
            {
                albumText.text = mapInfo.songInfo.album;
            }

        }

        // With no entries, the reveal runs at once instead of waiting on LoadCo. The scroll view
        // is then set again just below from mapNames.
        if (mapContentHolder.childCount <= 0)
        {
            mapBackground.gameObject.SetActive(false);
            vSc.SetActive(false);
            if (!loaded) ShowBeatmaps();
        }

        bool s = mapNames.Count > 0;
        noMapText.SetActive(!s);
        vSc.SetActive(s);

        // Before the reveal, the list is forced to alpha 0 on every frame.
        if (!loaded) FadeMenu(0, beatmaps, 0);
    }

    /// <summary>
    /// Rebuilds only when the child count differs from the name count. The background is switched
    /// on only if entries already existed before the rebuild.
    /// </summary>
    void UpdateMapList()
    {
        if (mapContentHolder.childCount > 0)
        {
            mapBackground.gameObject.SetActive(true);
        }
        if (mapContentHolder.childCount == mapNames.Count) return;

        foreach (Transform r in mapContentHolder)
        {
            Destroy(r.gameObject);
        }

        foreach (string mapName in mapNames)
        {
            // The entry's SongContent sits on the prefab's first child.
            SongContent song = Instantiate(mapContentPrefab, mapContentHolder).transform.GetChild(0).GetComponent<SongContent>();
            song.mapName = mapName;
        }
    }

    public void UpdateMapInfo(string mapName)
    {
        // With no maps, nothing is changed and the previous details stay as they are.
        if (mapNames.Count == 0) return;

        selectedMap = mapName;
        mapInfo = MapManager.LoadMapInfo(selectedMap);
        Inputs inputs = mapInfo.LoadInputs(true);
        countPerInput = inputs.GetCountPerInput();
        foreach (Transform r in inputContentHolder)
        {
            Destroy(r.gameObject);
        }
        foreach (KeyValuePair<string, int> key in countPerInput)
        {
            GameObject keyPref = Instantiate(inputTextPref, inputContentHolder);
            string s = string.Empty;
            // The "Return" key is shown as "Enter".
            if (key.Key == "Return")
            {
                s = "Enter";
            }
            else
            {
                s = key.Key;
            }
            keyPref.transform.GetChild(0).GetComponent<TMP_Text>().text = $"{s}: {key.Value}";
        }
        string l;
        if (inputs.inputs.Count > 0)
        {
            // The pattern keeps minutes and seconds, so a length of 3 min 5 s reads 03:05.
            l = inputs.GetMapLength().ToString("mm':'ss");
        }
        else
        {
            // A map with no inputs reads "none" and gets a single line saying so.
            l = "none";
            GameObject keyPref = Instantiate(inputTextPref, inputContentHolder);
            keyPref.transform.GetChild(0).GetComponent<TMP_Text>().text = "This map has 0 inputs";
        }
        lengthText.text = l;
    }

    public void DeleteMapPopup()
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("Are you sure?", "Do you want to delete this map?", new NotificationButton[] { new NotificationButton("Yes", deleteMapEvent), new NotificationButton("No", cancelEvent) }, new Vector2(700, 350));
        backButton.enabled = false;
    }


    public void DeleteMap()
    {
        MapManager.DeleteMap(selectedMap);
        // The map is deleted from disk and from the name list, and every entry flagged selected is
        // then destroyed.
        mapNames.Remove(selectedMap);
        foreach (SongContent map in FindObjectsOfType<SongContent>())
        {
            if (!map.selected) continue;
            Destroy(map.transform.parent.gameObject);
        }
        // Destroy takes effect at the end of the frame, so the deleted entry, still selected, is
        // left out of the random pick.
        SongContent[] songs = FindObjectsOfType<SongContent>().Where(song => !song.selected).ToArray();
        if (songs.Length != 0)
        {
            // If entries remain, a random one becomes selected. With none left, the next Update
            // finds the holder empty and hides the background and scroll view.
            songs[UnityEngine.Random.Range(0, songs.Length)].SelectMap();
        }
    }

    public void ShowBeatmaps()
    {
        StartCoroutine(ShowBeatmapsCo());
    }

    /// <summary>
    /// While the loading panel fades out over 0.15 s, a random entry is selected. After that delay
    /// the panel is turned off and the list fades in. The background is shown only when there was
    /// an entry to select.
    /// </summary>
    IEnumerator ShowBeatmapsCo()
    {
        if (!loaded)
        {
            // Set before anything else, so that calls from both Update and LoadCo reveal the list
            // only once.
            loaded = true;
            FadeMenu(0, loadingPanel, 0.15f);
            SongContent[] songs = FindObjectsOfType<SongContent>();
            if (songs.Length != 0)
            {
                songs[UnityEngine.Random.Range(0, songs.Length)].SelectMap();
            }
            yield return new WaitForSeconds(0.15f);
            if (songs.Length != 0){
                mapBackground.gameObject.SetActive(true);
            }
            loadingPanel.gameObject.SetActive(false);
            FadeMenu(1, beatmaps, 0.15f);
        }
    }

    public void OpenPanel(GameObject panel)
    {
        // The panel jumps to invisible before it is activated, so the fade always starts from
        // zero.
        FadeMenu(0, panel.transform, 0); // Spécifique a cette fonction
        // A close still waiting to turn the panel off is cancelled.
        if (panelClosings.TryGetValue(panel, out Coroutine closing)) StopCoroutine(closing);
        panel.SetActive(true); // ACTIVE LE PANEL
        FadeMenu(1, panel.transform, 0.15f); // Les textes apparaissent
    }

    public void ClosePanel(GameObject panel)
    {
        // The panel jumps to fully visible and is kept active so the fade-out can be seen. It is
        // then turned off after the same 0.15 s that the fade takes.
        FadeMenu(1, panel.transform, 0); // Spécifique a cette fonction
        panel.SetActive(true);
        FadeMenu(0, panel.transform, 0.15f);

        IEnumerator PanelDisabling()
        {
            yield return new WaitForSeconds(0.15f);
            panel.SetActive(false); // DESACTIVE LE PANEL
        }
        panelClosings[panel] = StartCoroutine(PanelDisabling());
    }

    void FadeMenu(float alpha, Transform t, float time)
    { // Changer juste le alpha.
        // CrossFadeAlpha changes the renderer's alpha, not Graphic.color, and ignores time scale.
        // Children that are inactive at call time are not found and so are not faded.
        foreach (Graphic graph in t.GetComponentsInChildren<Graphic>())
        {
            graph.CrossFadeAlpha(alpha, time, true);
        }
    }


    public void StartSpriteSwap(Sprite targetSprite)
    {
        if (swapCoroutine != null)
            StopCoroutine(swapCoroutine);

        swapCoroutine = StartCoroutine(FadeToSprite(targetSprite));
    }

    /// <summary>
    /// Runs two phases of fadeDuration each. With a deltaTime of 0.05 and the default 0.15, the
    /// fade-out takes alpha to 2/3, 1/3, then 0 of its start value, and the fade-in runs 1/3, 2/3,
    /// 1. Lerp clamps, so t above 1 on the last frame is harmless.
    /// </summary>
    IEnumerator FadeToSprite(Sprite targetSprite)
    {
        // Étape 1 : Effacer l’image actuelle
        Color initialColor = mapBackground.color;
        float elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / fadeDuration;
            Color newColor = initialColor;
            // The fade-out starts at the current alpha, so an interrupted swap fades on from there.
            newColor.a = Mathf.Lerp(initialColor.a, 0f, t); // Passe de 100% à 0%
            mapBackground.color = newColor;
            yield return null;
        }

        // Étape 2 : Changer l'image (instantanément quand elle est invisible)
        mapBackground.sprite = targetSprite;

        // Étape 3 : Allumer la nouvelle image progressivement
        elapsedTime = 0f;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / fadeDuration;
            // Only alpha changes, and the image keeps its RGB tint.
            Color newColor = mapBackground.color;
            newColor.a = Mathf.Lerp(0f, 1f, t); // Passe de 0% à 100%
            mapBackground.color = newColor;
            yield return null;
        }

        // Assurer l’opacité finale à 100%
        Color finalColor = mapBackground.color;
        finalColor.a = 1f;
        mapBackground.color = finalColor;
    }
}
