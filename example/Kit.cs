/*
 * Builds scene objects in code: each UI helper starts from a RectTransform node and adds the
 * image, font, colour and sound components the game's scripts read, and Bind wires events to
 * methods as persistent listeners. BeginScene sets the shared sound prefab, so it must run before
 * any Button, Field or Sound call in a scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the scenes are made of: UI objects carrying the theme bindings the scripts expect, and the
/// persistent calls that the scene sets on their events.
/// </summary>
public static class Kit
{
    /// <summary>
    /// Set by BeginScene and handed to every sound component built after it.
    /// </summary>
    static GameObject soundPrefab;

    // Every scene has its camera, event system and the object that click and type sounds spawn.
    public static void BeginScene()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        // The tag lets Camera.main find this camera; at z -10 it looks toward objects placed at z
        // 0.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        // Commands.Click sends its clicks through EventSystem.current, which this object provides.
        new GameObject("EventSystem", typeof(EventSystem));

        soundPrefab = Host.Prefab(new GameObject("Sound", typeof(AudioSource)));
        soundPrefab.AddComponent<UntilDestroy>().audio = true;
    }

    public static GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the new node's local layout instead of preserving its
        // world position.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static GameObject Panel(string name, Transform parent, bool active = true)
    {
        GameObject go = Node(name, parent, active);
        go.AddComponent<Image>();
        // Panels take the theme's box colour.
        go.AddComponent<ChangeUiColor>().boxColor = true;
        return go;
    }

    public static TMP_Text Text(string name, Transform parent, string text = "", bool bold = false)
    {
        GameObject go = Node(name, parent);
        TMP_Text label = go.AddComponent<TextMeshProUGUI>();
        label.text = text;
        go.AddComponent<ChangeResource>().resource = bold ? ChangeResource.Resource.boldFont : ChangeResource.Resource.lightFont;
        go.AddComponent<ChangeUiColor>().textColor = true;
        return label;
    }

    public static Image Image(string name, Transform parent, ChangeResource.Resource? resource = null)
    {
        GameObject go = Node(name, parent);
        Image image = go.AddComponent<Image>();
        if (resource.HasValue)
        {
            go.AddComponent<ChangeResource>().resource = resource.Value;
        }
        return image;
    }

    public static PlayRandomSound Sound(GameObject on, PlayRandomSound.SoundType type, bool hover = false)
    {
        PlayRandomSound sound = on.AddComponent<PlayRandomSound>();
        sound.soundPref = soundPrefab;
        sound.sound = type;
        sound.hover = hover;
        return sound;
    }

    // A themed button whose click calls method on target, with a fixed argument when one is given.
    public static Button Button(string label, Transform parent, Object target, string method, object argument = null)
    {
        // The object is named after its label, the same text its Label child shows for
        // Commands.Click to find.
        GameObject go = Node(label, parent);
        go.AddComponent<Image>();
        go.AddComponent<ChangeResource>().resource = ChangeResource.Resource.button;
        go.AddComponent<Shadow>();
        ChangeUiColor colors = go.AddComponent<ChangeUiColor>();
        colors.buttonColor = true;
        colors.shadow = true;
        Button button = go.AddComponent<Button>();
        Image gradient = Image("Gradient", go.transform);
        gradient.gameObject.AddComponent<ChangeUiColor>().gradient = true;
        TMP_Text text = Text("Label", go.transform, label, true);
        // Button labels switch from the main text colour to the second one.
        text.GetComponent<ChangeUiColor>().textColor = false;
        text.GetComponent<ChangeUiColor>().textColor2 = true;
        // The click sound is bound before the target's method, so it comes first in onClick's
        // listener list.
        Bind(button.onClick, Sound(go, PlayRandomSound.SoundType.click1), "PlaySound");
        Sound(go, PlayRandomSound.SoundType.hover, true);
        // A null target gives a button that only plays its sounds.
        if (target != null)
        {
            Bind(button.onClick, target, method, argument);
        }
        return button;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, Object target, string method, bool wholeNumbers = false)
    {
        GameObject go = Node(name, parent);
        Slider slider = go.AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = wholeNumbers;
        if (target != null)
        {
            Bind(slider.onValueChanged, target, method);
        }
        return slider;
    }

    public static TMP_InputField Field(string name, Transform parent)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<ChangeUiColor>().boxColor = true;
        TMP_InputField field = go.AddComponent<TMP_InputField>();
        // Every change of the field's text plays the typing sound.
        Bind(field.onValueChanged, Sound(go, PlayRandomSound.SoundType.type), "PlaySound");
        return field;
    }

    // A switch whose animator shows its state, flipped by method on target.
    public static Animator Toggle(string name, Transform parent, Object target, string method, object argument = null)
    {
        Button button = Button(name, parent, target, method, argument);
        // A toggle is a full Button, so its name is also its shown label and clicking it calls
        // method on target.
        return button.gameObject.AddComponent<Animator>();
    }

    public static CallFunctionWithKey Key(GameObject on, KeyCode key, Object target, string method, object argument = null)
    {
        CallFunctionWithKey call = on.AddComponent<CallFunctionWithKey>();
        call.key = key;
        Bind(call.ev, target, method, argument);
        return call;
    }

    public static void Bind(UnityEngine.Events.UnityEventBase ev, Object target, string method, object argument = null)
    {
        ev.AddPersistentListener(target, method, argument);
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        // Without a parent the object is a plain scene-root GameObject with no RectTransform; with
        // one it is a UI node.
        GameObject go = parent == null ? new GameObject(name) : Node(name, parent);
        return go.AddComponent<T>();
    }
}
