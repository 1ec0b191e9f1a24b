// Stand-in for the asset-store colour picker: it opens on startingColor, and the colour the user
// picks is sent through onColorChange, which the scene binds to its swatch.
using System;
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    [Serializable]
    public class ColorUpdateEvent : UnityEvent<Color> { }

    public Color startingColor = Color.white;
    public ColorUpdateEvent onColorChange = new ColorUpdateEvent();
    [SerializeField] Color m_Color = Color.white;
    [NonSerialized] bool opening;

    public Color color
    {
        get { return m_Color; }
        set
        {
            m_Color = value;
            onColorChange.Invoke(value);
        }
    }

    void OnEnable()
    {
        opening = true;
    }

    // The picker takes the starting colour on its first frame open, after its opener has set it.
    void Update()
    {
        if (!opening)
            return;
        opening = false;
        m_Color = startingColor;
    }
}
