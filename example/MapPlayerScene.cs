/*
 * Builds the map player scene from code. MapPlayer gets its song, timeline, note template and
 * background, and an IntroAnimation points back at it. A Canvas then holds the HUD, the pause
 * menu, the death screen and the results screen. PauseManager and InputManager receive MapPlayer's
 * song, black panel, scrobble text and black panel Animator, so those MapPlayer fields are set
 * before the two managers are wired.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Map Player" scene: the timeline of notes, the judging, the pause menu and the end and
/// death screens. The song starts after the intro, as the scene's animation does.
/// </summary>
public static class MapPlayerScene
{
    public static void Build()
    {
        Kit.BeginScene();
        MainMenuScene.Cursor();

        MapPlayer p = Kit.Add<MapPlayer>("Map Player");
        p.song = p.gameObject.AddComponent<AudioSource>();
        p.timeLine = new GameObject("Timeline").transform;
        // Same timeline origin, x = -4.5, as the editor's note timeline.
        p.timeLine.position = new Vector3(-4.5f, 0, 0);
        p.keyPrefab = NotePrefab();
        p.background = Sprite("Background", null).GetComponent<SpriteRenderer>();
        p.backgroundAnim = p.background.gameObject.AddComponent<Animator>();
        Kit.Add<IntroAnimation>("Intro").player = p;

        Transform ui = Kit.Node("Canvas", null).transform;
        ui.gameObject.AddComponent<Canvas>();
        p.mapNameText = Kit.Text("Map Name", ui, "", true);
        p.artistNameText = Kit.Text("Artist", ui);
        p.timeText = Kit.Text("Time", ui);
        p.progressSlider = Kit.Image("Progress", ui);
        p.scrobbleText = Kit.Text("Scrobbled", ui, "Scrobbled").gameObject;
        // The scrobble notice starts hidden, and InputManager receives the same object below.
        p.scrobbleText.SetActive(false);
        p.blackPanel = Kit.Panel("Black Panel", ui, false);
        p.blackPanel.AddComponent<Animator>();
        p.blackPanelAnim = p.blackPanel.GetComponent<Animator>();

        PauseManager pause = Kit.Add<PauseManager>("Pause Manager", ui);
        // The pause menu shares MapPlayer's AudioSource and black panel rather than owning its
        // own.
        pause.song = p.song;
        pause.blackPanel = p.blackPanel;
        pause.panel = Kit.Panel("Pause", ui, false).transform;
        pause.panel.gameObject.AddComponent<Animator>();
        Kit.Button("Resume", pause.panel, pause, "TogglePause");
        Kit.Button("Retry", pause.panel, pause, "Rerty");
        Kit.Button("Menu", pause.panel, pause, "Menu");
        p.pauseManager = pause;

        InputManager im = Kit.Add<InputManager>("Input Manager");
        // Hit windows in seconds widen in order: 0.05 for perfect, 0.1 for good, 0.15 for miss.
        im.perfectHitTime = 0.05f;
        im.goodHitTime = 0.1f;
        im.missHitTime = 0.15f;
        im.pauseManager = pause.gameObject;
        im.scrobbleText = p.scrobbleText;
        im.blackPanelAnim = p.blackPanelAnim;
        im.comboText = Kit.Text("Combo", ui, "", true);
        im.comboText.gameObject.AddComponent<Animator>();
        im.accText = Kit.Text("Accuracy", ui);
        // The health slider has no target method.
        im.healthBar = Kit.Slider("Health", ui, 0, 1, null, null);
        im.inputAnim = Sprite("Input", null).AddComponent<Animator>();
        im.glowAnim = Sprite("Glow", null).AddComponent<Animator>();
        im.hitText = Sprite("Hit Text", null);
        im.hitText.AddComponent<Animator>();
        im.redPanel = Kit.Panel("Red Panel", ui).AddComponent<Animator>();
        // Kit.Panel's ChangeUiColor has its boxColor flag turned off, and a second ChangeUiColor
        // with missColor is added beside it.
        im.redPanel.GetComponent<ChangeUiColor>().boxColor = false;
        im.redPanel.gameObject.AddComponent<ChangeUiColor>().missColor = true;
        im.capsAnim = Kit.Image("Caps Lock", ui, ChangeResource.Resource.caps).gameObject.AddComponent<Animator>();
        // This relies on Camera.main, which is null when no enabled camera is tagged MainCamera.
        im.cameraAnim = Camera.main.gameObject.AddComponent<Animator>();

        // The death and end screens are created inactive, each with its own Retry and Menu buttons
        // calling InputManager or MapPlayer.
        im.dieCanvas = Kit.Node("Death Screen", ui, false);
        Kit.Panel("Death Background", im.dieCanvas.transform);
        Transform die = Kit.Panel("Death Panel", im.dieCanvas.transform).transform;
        die.gameObject.AddComponent<Animator>();
        Kit.Text("Death Title", die, "You died", true);
        im.perfectText = Kit.Text("Death Perfects", die);
        im.goodText = Kit.Text("Death Goods", die);
        im.missText = Kit.Text("Death Misses", die);
        im.accText2 = Kit.Text("Death Accuracy", die);
        im.progressText = Kit.Text("Death Progress", die);
        Kit.Button("Retry", die, im, "Retry");
        Kit.Button("Menu", die, im, "Menu");

        GameObject end = Kit.Node("End Screen", ui, false);
        p.endScreen = Kit.Panel("Results", end.transform).transform;
        p.endScreen.gameObject.AddComponent<Animator>();
        Kit.Text("Results Title", p.endScreen, "Results", true);
        p.perfectText = Kit.Text("Perfects", p.endScreen);
        p.goodText = Kit.Text("Goods", p.endScreen);
        p.missText = Kit.Text("Misses", p.endScreen);
        p.accText = Kit.Text("Accuracy", p.endScreen);
        Kit.Button("Retry", p.endScreen, p, "Retry");
        Kit.Button("Menu", p.endScreen, p, "Menu");
    }

    /// <summary>
    /// With a null parent the sprite stays at the scene root; worldPositionStays false keeps its
    /// local values.
    /// </summary>
    static GameObject Sprite(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(SpriteRenderer));
        go.transform.SetParent(parent, false);
        return go;
    }

    // A note, hidden until the map player shows it: its image (child 0), key text (1), key icon
    // (2), gradient and sounds.
    static GameObject NotePrefab()
    {
        GameObject go = Kit.Node("Note", null, false);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<Canvas>();
        // VisibilityController here is where the editor's note template has
        // OldVisibilityController, and this note has no button or menu.
        go.AddComponent<VisibilityController>();
        KeyAnimations note = go.AddComponent<KeyAnimations>();
        note.noteImage = Kit.Image("Note Image", go.transform);
        note.noteText = Kit.Text("Key", go.transform, "", true);
        note.noteImage2 = Kit.Image("Icon", go.transform);
        note.noteImage2.enabled = false;
        note.gradientImage = Kit.Image("Gradient", go.transform);
        note.hitSound = Kit.Add<AudioSource>("Hit Sound", go.transform);
        note.missSound = Kit.Add<AudioSource>("Miss Sound", go.transform);
        return Host.Prefab(go);
    }
}
