/*
 * Builds the map editor scene from code. First comes an InputRecorder that owns the song,
 * background sprite, virtual camera, timelines and note template. Then a Canvas holds the active
 * map selection list, a hidden new-map form and a hidden editor panel. Most buttons and Escape
 * keys call InputRecorder or the selection animation by method name. NewMapPanel runs before the
 * New Map button is made, because that button takes the returned panel as its argument.
 */
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Map Editor" scene: the map list, the new map form and the editor with its timeline.
/// </summary>
public static class MapEditorScene
{
    public static void Build()
    {
        Kit.BeginScene();
        MainMenuScene.Cursor();

        InputRecorder r = Kit.Add<InputRecorder>("Input Recorder");
        r.song = r.gameObject.AddComponent<AudioSource>();
        r.background = new GameObject("Background", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        r.cam = Kit.Add<CinemachineVirtualCamera>("Virtual Camera");
        r.bonusHitTime = 0.1f;
        r.timeLine = new GameObject("Timeline").transform;
        // The note timeline and the BPM tick timeline share the same origin at x = -4.5.
        r.timeLine.position = new Vector3(-4.5f, 0, 0);
        r.bpmTickTimeline = new GameObject("BPM Ticks").transform;
        r.bpmTickTimeline.position = new Vector3(-4.5f, 0, 0);
        // ChangeUiColor and OffscreenVis are added to the tick template after Host.Prefab returns
        // it.
        r.bpmTick = Host.Prefab(new GameObject("BPM Tick", typeof(SpriteRenderer)));
        r.bpmTick.AddComponent<ChangeUiColor>().timeLineColor = true;
        r.bpmTick.AddComponent<OffscreenVis>();
        r.keyPrefab = NotePrefab();

        Transform ui = Kit.Node("Canvas", null).transform;
        ui.gameObject.AddComponent<Canvas>();
        ui.gameObject.AddComponent<ChangeUiColor>().uiScale = true;

        GameObject selection = Kit.Node("Map Selection", ui);
        selection.AddComponent<Animator>();
        MapSelectAnimation animation = selection.AddComponent<MapSelectAnimation>();
        animation.parent = selection.transform;
        animation.panel = Kit.Panel("Maps Panel", selection.transform).transform;
        r.mapSelectionPanel = selection;
        r.mapContentHolder = Kit.Node("Map List", animation.panel).transform;
        r.mapContentPrefab = MapContentPrefab();
        r.noMapsText = Kit.Text("No Maps", animation.panel, "No maps yet.").gameObject;
        GameObject newMap = NewMapPanel(r, ui);
        Kit.Button("New Map", animation.panel, r, "OpenPanel", newMap);
        Kit.Button("Back", animation.panel, animation, "Menu");
        // On the selection screen Escape calls the animation's Menu, while the editor gets its own
        // Escape key calling ExitEditor.
        r.backButtonMaps = Kit.Key(selection, KeyCode.Escape, animation, "Menu");

        GameObject editor = Kit.Node("Editor", ui, false);
        // The editor node is created inactive and is the only gameplay element handed to
        // InputRecorder.
        r.gameplayElements = new[] { editor };
        r.mapNameText = Kit.Text("Map Name", editor.transform, "", true);
        r.artistNameText = Kit.Text("Artist", editor.transform);
        r.timeText = Kit.Text("Time", editor.transform);
        // The record and play buttons have no direct target. Their bindings pass the button's own
        // Label text component to ToggleRecording and TogglePlayMode.
        Button record = Kit.Button("Start Recording", editor.transform, null, null);
        r.recordButtonText = record.transform.Find("Label").GetComponent<TMP_Text>();
        Kit.Bind(record.onClick, r, "ToggleRecording", r.recordButtonText);
        Button play = Kit.Button("Start Playing", editor.transform, null, null);
        r.playButtonText = play.transform.Find("Label").GetComponent<TMP_Text>();
        Kit.Bind(play.onClick, r, "TogglePlayMode", r.playButtonText);
        Kit.Button("Reset Map", editor.transform, r, "ResetMapPopup");
        Kit.Button("Export Map", editor.transform, r, "ExportMap");
        r.backButton = Kit.Button("Exit Editor", editor.transform, r, "ExitEditor").gameObject;
        r.startTimeSlider = Kit.Slider("Start Time", editor.transform, 0, 20, r, "SetStartTime");
        r.startTimeText = Kit.Text("Start Time Value", editor.transform);
        // Zoom ranges from 1 to 10 and starts at 5. SetValueWithoutNotify sets that value without
        // calling OnZoomChange.
        Kit.Slider("Zoom", editor.transform, 1, 10, r, "OnZoomChange").SetValueWithoutNotify(5);
        r.backButtonEditor = Kit.Key(editor, KeyCode.Escape, r, "ExitEditor");
        Kit.Bind(r.resetMapEvent, r, "ResetMap");
        // cancelEvent passes true to the editor Escape key's enabled setter.
        Kit.Bind(r.cancelEvent, r.backButtonEditor, "set_enabled", true);
    }

    /// <summary>
    /// Create has two listeners in order: CreateNewMap, then ClosePanel with this panel. Cancel
    /// closes the panel first and then calls ResetAllPathStrings.
    /// </summary>
    static GameObject NewMapPanel(InputRecorder r, Transform ui)
    {
        GameObject panel = Kit.Panel("New Map Panel", ui, false);
        r.newMapNameText = Kit.Field("Map Name", panel.transform);
        r.newMapperText = Kit.Field("Mapper", panel.transform);
        r.newMapSongText = Kit.Field("Song", panel.transform);
        r.newMapArtistText = Kit.Field("Artist", panel.transform);
        r.newMapAlbumText = Kit.Field("Album", panel.transform);
        r.newMapBpmText = Kit.Field("BPM", panel.transform);
        r.newMapBpmMultiplierText = Kit.Field("BPM Multiplier", panel.transform);
        Kit.Button("Choose Audio", panel.transform, r, "GetAudio");
        r.audioFileName = Kit.Text("Audio File", panel.transform, "File not selected.");
        Kit.Button("Choose Background", panel.transform, r, "GetBgImage");
        r.backgroundFileName = Kit.Text("Background File", panel.transform, "File not selected.");
        Button create = Kit.Button("Create", panel.transform, r, "CreateNewMap");
        Kit.Bind(create.onClick, r, "ClosePanel", panel);
        r.createButton = create.gameObject;
        Button cancel = Kit.Button("Cancel", panel.transform, r, "ClosePanel", panel);
        Kit.Bind(cancel.onClick, r, "ResetAllPathStrings");
        return panel;
    }

    /// <summary>
    /// Each map entry has a background, a name, and Edit and Delete buttons calling MapContent.
    /// deleteMapEvent runs DeleteMap and cancelEvent runs Cancel.
    /// </summary>
    static GameObject MapContentPrefab()
    {
        GameObject go = Kit.Panel("Map Entry", null);
        MapContent content = go.AddComponent<MapContent>();
        content.mapBackground = Kit.Image("Map Background", go.transform);
        content.mapNameText = Kit.Text("Map Name", go.transform, "", true);
        Kit.Button("Edit", go.transform, content, "EditMap");
        Kit.Button("Delete", go.transform, content, "DeleteMapPopup");
        Kit.Bind(content.deleteMapEvent, content, "DeleteMap");
        Kit.Bind(content.cancelEvent, content, "Cancel");
        return Host.Prefab(go);
    }

    // A note: its button (child 0), key text (1) and key icon (2), then its menu and sounds. A
    // right-click anywhere on the note opens its menu.
    static GameObject NotePrefab()
    {
        GameObject go = Kit.Node("Note", null);
        // A kinematic Rigidbody2D is not moved by forces or gravity.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<Canvas>();
        KeyAnimations note = go.AddComponent<KeyAnimations>();
        KeyEditor edit = go.AddComponent<KeyEditor>();
        go.AddComponent<OldVisibilityController>();
        // Both the left-click button and the right-click event call ToggleMenu, so either click
        // toggles the same menu. The button's label is cleared below.
        Button button = Kit.Button("Note Button", go.transform, edit, "ToggleMenu");
        Kit.Bind(go.AddComponent<UiOnClick>().rightClickEvent, edit, "ToggleMenu");
        button.transform.Find("Label").GetComponent<TMP_Text>().text = "";
        note.noteImage = button.GetComponent<Image>();
        note.noteText = Kit.Text("Key", go.transform, "", true);
        note.noteImage2 = Kit.Image("Icon", go.transform);
        note.noteImage2.enabled = false;
        note.gradientImage = Kit.Image("Gradient", go.transform);
        edit.menu = Kit.Panel("Note Menu", go.transform, false);
        // The note menu is created inactive, and OnEnablePos gets posY 1.5.
        edit.menu.AddComponent<OnEnablePos>().posY = 1.5f;
        Kit.Button("Move", edit.menu.transform, edit, "Move");
        Kit.Button("Change Key", edit.menu.transform, edit, "ChangeInput");
        Kit.Button("Delete Note", edit.menu.transform, edit, "Delete");
        note.hitSound = Kit.Add<AudioSource>("Hit Sound", go.transform);
        note.missSound = Kit.Add<AudioSource>("Miss Sound", go.transform);
        return Host.Prefab(go);
    }
}
