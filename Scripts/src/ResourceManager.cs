/*
 * Loads a user theme's replacement sprites, audio clips and fonts from the theme folder and keeps
 * them in one persistent singleton that other scripts read. LoadResources reads the theme info
 * and, for each override group present, starts one coroutine per sprite or clip. Each coroutine
 * reads a file through UnityWebRequest and hands the result to a callback that writes it into the
 * matching field by reference. Sprite and single-clip callbacks then make every ChangeResource in
 * the scene refresh, while list clips are only appended. Fonts load synchronously, and holding
 * Left Alt with R reruns the whole load once per key press.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DalsaVia;
using UnityEngine;
using UnityEngine.Networking;

public class ResourceManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own game object instead.
    /// </summary>
    public static ResourceManager instance;

    //Typography Sprites
    [HideInInspector] public Sprite typoSprite;
    [HideInInspector] public Sprite jamSprite;
    [HideInInspector] public Sprite underscoreSprite;
    [HideInInspector] public Sprite typoGradientSprite;
    [HideInInspector] public Sprite jamGradientSprite;
    [HideInInspector] public Sprite underscoreGradientSprite;

    //UI Sprites
    [HideInInspector] public Sprite buttonSprite;
    [HideInInspector] public Sprite cursorBaseSprite;
    [HideInInspector] public Sprite cursorOutlineSprite;

    //Game Sprites
    [HideInInspector] public Sprite perfectHitSprite;
    [HideInInspector] public Sprite goodHitSprite;
    [HideInInspector] public Sprite missedHitSprite;

    //Icon Sprites
    [HideInInspector] public Sprite applySprite, arrowSprite, audioSprite, backgroundSprite, deleteSprite, discordSprite, displaySprite, editSprite, exportSprite, fileSprite, gearSprite, heartSprite, infoSprite, listSprite, loadingSprite, difficultySprite, menuSprite, presetSprite, quitSprite, refreshSprite, retrySprite, themeSprite;

    //Keybinding Sprites
    [HideInInspector] public Sprite addSprite, capsSprite, noteSprite, spaceSprite, enterSprite, capsLockSprite, anySprite;

    //Audio
    [HideInInspector] public List<AudioClip> menuSongs;
    [HideInInspector] public AudioClip click1;
    [HideInInspector] public AudioClip click2;
    [HideInInspector] public AudioClip hover;
    [HideInInspector] public List<AudioClip> typeSounds;
    [HideInInspector] public AudioClip hitSound;
    [HideInInspector] public AudioClip missSound;

    //Fonts
    [HideInInspector] public TMP_FontAsset lightFont;
    [HideInInspector] public TMP_FontAsset boldFont;
    [HideInInspector] public TMP_FontAsset gameplayFont;
    [HideInInspector] public TMP_FontAsset noteFont;

    /// <summary>
    /// Edge flag for the reload shortcut: it stays true while the chord is held after a reload, so
    /// a held chord reloads only once.
    /// </summary>
    private bool once = false;

    /// <summary>
    /// Counts the audio reloads, so a clip from an earlier reload that arrives late is dropped.
    /// </summary>
    private int audioLoads;

    /// <summary>
    /// Receives the theme's sprite description and the Sprite built from it once the texture file
    /// has been read.
    /// </summary>
    public delegate void SpriteLoadedFunction(CustomSprite customSprite, Sprite sprite);

    private void Awake()
    {
        // A second ResourceManager destroys its own object, so the instance kept across scene
        // loads by DontDestroyOnLoad stays the one that instance points to.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(transform.gameObject);
        }

        // Loading starts here, but sprites and clips arrive over later frames, so until then the
        // fields hold their earlier values.
        LoadResources();
    }

    private void Update()
    {
        // Example: holding Left Alt and R for 30 frames reloads on the first of them only;
        // releasing either key clears once, so the next press reloads again.
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.R))
        {
            if (!once)
            {
                LoadResources();

                once = true;
            }
        }
        else { once = false; }
    }

    public void LoadResources()
    {
        ThemeInfo themeInfo = ThemeManager.LoadUserThemeInfo();

        // With no resourceOverride nothing is replaced, and every field keeps its current asset,
        // also on a reload.
        if (themeInfo.resourceOverride is null)
            return;

        // A null entry is skipped inside LoadSprite, so a theme can replace only some sprites; the
        // fields it omits keep their current sprite.
        if (themeInfo.resourceOverride.spriteOverride is not null)
        {
            SpriteOverride so = themeInfo.resourceOverride.spriteOverride;

            // Each lambda passes a different field by reference, so one AssignLoadedSprite serves
            // all 41 fields; with every entry set, 41 coroutines run at once and each completion
            // triggers its own refresh pass.
            LoadSprite(themeInfo, so.typoSprite, (cs, s) => AssignLoadedSprite(ref typoSprite, cs, s));
            LoadSprite(themeInfo, so.jamSprite, (cs, s) => AssignLoadedSprite(ref jamSprite, cs, s));
            LoadSprite(themeInfo, so.underscoreSprite, (cs, s) => AssignLoadedSprite(ref underscoreSprite, cs, s));
            LoadSprite(themeInfo, so.typoGradientSprite, (cs, s) => AssignLoadedSprite(ref typoGradientSprite, cs, s));
            LoadSprite(themeInfo, so.jamGradientSprite, (cs, s) => AssignLoadedSprite(ref jamGradientSprite, cs, s));
            LoadSprite(themeInfo, so.underscoreGradientSprite, (cs, s) => AssignLoadedSprite(ref underscoreGradientSprite, cs, s));
            LoadSprite(themeInfo, so.buttonSprite, (cs, s) => AssignLoadedSprite(ref buttonSprite, cs, s));
            LoadSprite(themeInfo, so.cursorBaseSprite, (cs, s) => AssignLoadedSprite(ref cursorBaseSprite, cs, s));
            LoadSprite(themeInfo, so.cursorOutlineSprite, (cs, s) => AssignLoadedSprite(ref cursorOutlineSprite, cs, s));
            LoadSprite(themeInfo, so.perfectHitSprite, (cs, s) => AssignLoadedSprite(ref perfectHitSprite, cs, s));
            LoadSprite(themeInfo, so.goodHitSprite, (cs, s) => AssignLoadedSprite(ref goodHitSprite, cs, s));
            LoadSprite(themeInfo, so.missedHitSprite, (cs, s) => AssignLoadedSprite(ref missedHitSprite, cs, s));
            LoadSprite(themeInfo, so.applySprite, (cs, s) => AssignLoadedSprite(ref applySprite, cs, s));
            LoadSprite(themeInfo, so.arrowSprite, (cs, s) => AssignLoadedSprite(ref arrowSprite, cs, s));
            LoadSprite(themeInfo, so.audioSprite, (cs, s) => AssignLoadedSprite(ref audioSprite, cs, s));
            LoadSprite(themeInfo, so.backgroundSprite, (cs, s) => AssignLoadedSprite(ref backgroundSprite, cs, s));
            LoadSprite(themeInfo, so.deleteSprite, (cs, s) => AssignLoadedSprite(ref deleteSprite, cs, s));
            LoadSprite(themeInfo, so.discordSprite, (cs, s) => AssignLoadedSprite(ref discordSprite, cs, s));
            LoadSprite(themeInfo, so.displaySprite, (cs, s) => AssignLoadedSprite(ref displaySprite, cs, s));
            LoadSprite(themeInfo, so.editSprite, (cs, s) => AssignLoadedSprite(ref editSprite, cs, s));
            LoadSprite(themeInfo, so.exportSprite, (cs, s) => AssignLoadedSprite(ref exportSprite, cs, s));
            LoadSprite(themeInfo, so.fileSprite, (cs, s) => AssignLoadedSprite(ref fileSprite, cs, s));
            LoadSprite(themeInfo, so.gearSprite, (cs, s) => AssignLoadedSprite(ref gearSprite, cs, s));
            LoadSprite(themeInfo, so.heartSprite, (cs, s) => AssignLoadedSprite(ref heartSprite, cs, s));
            LoadSprite(themeInfo, so.infoSprite, (cs, s) => AssignLoadedSprite(ref infoSprite, cs, s));
            LoadSprite(themeInfo, so.listSprite, (cs, s) => AssignLoadedSprite(ref listSprite, cs, s));
            LoadSprite(themeInfo, so.loadingSprite, (cs, s) => AssignLoadedSprite(ref loadingSprite, cs, s));
            LoadSprite(themeInfo, so.difficultySprite, (cs, s) => AssignLoadedSprite(ref difficultySprite, cs, s));
            LoadSprite(themeInfo, so.menuSprite, (cs, s) => AssignLoadedSprite(ref menuSprite, cs, s));
            LoadSprite(themeInfo, so.presetSprite, (cs, s) => AssignLoadedSprite(ref presetSprite, cs, s));
            LoadSprite(themeInfo, so.quitSprite, (cs, s) => AssignLoadedSprite(ref quitSprite, cs, s));
            LoadSprite(themeInfo, so.refreshSprite, (cs, s) => AssignLoadedSprite(ref refreshSprite, cs, s));
            LoadSprite(themeInfo, so.retrySprite, (cs, s) => AssignLoadedSprite(ref retrySprite, cs, s));
            LoadSprite(themeInfo, so.themeSprite, (cs, s) => AssignLoadedSprite(ref themeSprite, cs, s));
            LoadSprite(themeInfo, so.addSprite, (cs, s) => AssignLoadedSprite(ref addSprite, cs, s));
            LoadSprite(themeInfo, so.capsSprite, (cs, s) => AssignLoadedSprite(ref capsSprite, cs, s));
            LoadSprite(themeInfo, so.noteSprite, (cs, s) => AssignLoadedSprite(ref noteSprite, cs, s));
            LoadSprite(themeInfo, so.spaceSprite, (cs, s) => AssignLoadedSprite(ref spaceSprite, cs, s));
            LoadSprite(themeInfo, so.enterSprite, (cs, s) => AssignLoadedSprite(ref enterSprite, cs, s));
            LoadSprite(themeInfo, so.capsLockSprite, (cs, s) => AssignLoadedSprite(ref capsLockSprite, cs, s));
            LoadSprite(themeInfo, so.anySprite, (cs, s) => AssignLoadedSprite(ref anySprite, cs, s));
        }

        if (themeInfo.resourceOverride.audioOverride is not null)
        {
            // The lists are emptied and the counter raised before any new request starts, so clips
            // still loading from an earlier reload are dropped rather than appended to the new
            // lists; until the new clips arrive, the lists are empty or partly filled.
            menuSongs.Clear();
            typeSounds.Clear();
            audioLoads++;

            AudioOverride audioOverride = themeInfo.resourceOverride.audioOverride;

            // One request per entry; songs join menuSongs in the order their loads finish, which
            // need not match the theme's list order.
            for (int i = 0; i < audioOverride.menuSongs.Count; i++)
            {
                LoadAudio(themeInfo, audioOverride.menuSongs[i], (cs, c) => AssignLoadedListClip(ref menuSongs, cs, c));
            }

            LoadAudio(themeInfo, audioOverride.click1, (cs, c) => AssignLoadedClip(ref click1, cs, c));
            LoadAudio(themeInfo, audioOverride.click2, (cs, c) => AssignLoadedClip(ref click2, cs, c));
            LoadAudio(themeInfo, audioOverride.hover, (cs, c) => AssignLoadedClip(ref hover, cs, c));

            // Same pattern as menuSongs: arrival order decides each clip's position in typeSounds.
            for (int i = 0; i < audioOverride.typeSounds.Count; i++)
            {
                LoadAudio(themeInfo, audioOverride.typeSounds[i], (cs, c) => AssignLoadedListClip(ref typeSounds, cs, c));
            }

            LoadAudio(themeInfo, audioOverride.hitSound, (cs, c) => AssignLoadedClip(ref hitSound, cs, c));
            LoadAudio(themeInfo, audioOverride.missSound, (cs, c) => AssignLoadedClip(ref missSound, cs, c));
        }

        if (themeInfo.resourceOverride.fontOverride is not null)
        {
            FontOverride fontOverride = themeInfo.resourceOverride.fontOverride;

            // Fonts are read on this frame; a missing file yields null, and that null replaces the
            // previous font.
            lightFont = LoadFont(fontOverride.normalFontPath);
            boldFont = LoadFont(fontOverride.boldFontPath);
            gameplayFont = LoadFont(fontOverride.gameplayFontPath);
            noteFont = LoadFont(fontOverride.noteFontPath);
        }
    }

    /// <summary>
    /// Stores the sprite, then asks every ChangeResource found in the scene to refresh, so bound
    /// components show the new sprite right away; the CustomSprite argument only matches the
    /// SpriteLoadedFunction signature.
    /// </summary>
    public void AssignLoadedSprite(ref Sprite sprite, CustomSprite customSprite, Sprite loadedSprite)
    {
        sprite = loadedSprite;

        ChangeResource[] resourceBindings = FindObjectsOfType<ChangeResource>();

        foreach (ChangeResource cr in resourceBindings)
        {
            cr.UpdateResource();
        }
    }

    public void LoadSprite(ThemeInfo themeInfo, CustomSprite customSprite, SpriteLoadedFunction callback)
    {
        // No coroutine starts for an omitted sprite, and the callback is never called.
        if (customSprite is null)
            return;

        // The local coroutine captures themeInfo and callback and finishes on a later frame, after
        // this method has returned.
        StartCoroutine(LoadSpriteCD(customSprite));

        IEnumerator LoadSpriteCD(CustomSprite customSprite)
        {
            using UnityWebRequest request = UnityWebRequestTexture.GetTexture($"file://{ThemePaths.GetThemeResourceFullPath(themeInfo.themeName, customSprite.imagePath)}");

            yield return request.SendWebRequest();

            // On a read error the coroutine ends without a callback or a log, and the field keeps
            // its previous sprite.
            if (request.isNetworkError || request.isHttpError)
                yield break;

            Texture2D loadedTexture = DownloadHandlerTexture.GetContent(request);

            if (loadedTexture is null)
                yield break;

            // The whole texture becomes the sprite; for example, a 128x64 image gives Rect(0, 0,
            // 128, 64).
            Rect textureRect = new(0, 0, loadedTexture.width, loadedTexture.height);

            // A zero border means no nine-slice; the theme's fields are reordered because Unity's
            // border vector runs left, bottom, right, top.
            Vector4 spriteBorder = new();

            if (customSprite.spriteBorder is not null)
                spriteBorder = new(customSprite.spriteBorder.left, customSprite.spriteBorder.bottom, customSprite.spriteBorder.right, customSprite.spriteBorder.top);

            // Pivot is the centre; pixelsPerUnit comes from the theme entry, so a value of 100
            // makes a 128-pixel-wide texture 1.28 world units wide.
            Sprite newSprite = Sprite.Create(loadedTexture, textureRect, Vector2.one * 0.5f, customSprite.pixelsPerUnit, 1, SpriteMeshType.FullRect, spriteBorder);

            callback(customSprite, newSprite);
        }
    }

    /// <summary>
    /// Receives the theme's audio description and the decoded clip.
    /// </summary>
    public delegate void AudioLoadedFunction(CustomAudio customAudio, AudioClip clip);

    /// <summary>
    /// Runs the same refresh pass as AssignLoadedSprite, so components using a single clip pick up
    /// the new one.
    /// </summary>
    private void AssignLoadedClip(ref AudioClip clip, CustomAudio customAudio, AudioClip loadedClip)
    {
        clip = loadedClip;

        ChangeResource[] resourceBindings = FindObjectsOfType<ChangeResource>();

        foreach (ChangeResource cr in resourceBindings)
        {
            cr.UpdateResource();
        }
    }

    /// <summary>
    /// Only appends and runs no refresh pass; because each clip has its own coroutine, the list
    /// fills in completion order.
    /// </summary>
    private void AssignLoadedListClip(ref List<AudioClip> clips, CustomAudio customAudio, AudioClip loadedClip)
    {
        clips.Add(loadedClip);
    }

    private void LoadAudio(ThemeInfo themeInfo, CustomAudio customAudio, AudioLoadedFunction callback)
    {
        // An omitted clip starts no request, and its field keeps the current clip.
        if (customAudio is null)
            return;

        // The counter is captured before the request. Example: two quick reloads raise audioLoads
        // to 1 and then 2, so a clip from the first reload returns with load 1, fails the check
        // and is dropped.
        int load = audioLoads;
        StartCoroutine(LoadAudioCD(customAudio));

        IEnumerator LoadAudioCD(CustomAudio customAudio)
        {
            using UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(ThemePaths.GetThemeResourceFullPath(themeInfo.themeName, customAudio.audioPath), AudioType.WAV);

            ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = true;

            yield return www.SendWebRequest();

            // A failed load, a null clip or a load that a later reload replaced leaves the field
            // unchanged and never calls the callback.
            if (www.result == UnityWebRequest.Result.Success && load == audioLoads)
            {
                AudioClip audioClip = ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;

                if (audioClip != null)
                {
                    callback(customAudio, audioClip);
                }
            }
        }
    }

    private TMP_FontAsset LoadFont(string fontName)
    {
        // Reads the theme info again instead of reusing LoadResources' copy, and resolves the font
        // name inside the current theme's folder.
        string fontPath = ThemePaths.GetThemeResourceFullPath(ThemeManager.LoadUserThemeInfo().themeName, fontName);

        // A missing file is logged and returns null, which the caller stores in the font field.
        if (!System.IO.File.Exists(fontPath))
        {
            Debug.LogError($"Failed to load font: {fontName}");
            return null;
        }

        // The full path goes to the Font constructor, and that font is then wrapped in a
        // TextMeshPro font asset at runtime.
        Font loadedFont = new(fontPath);

        return TMP_FontAsset.CreateFontAsset(loadedFont);
    }
}
