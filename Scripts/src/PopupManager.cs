/*
 * Keeps one persistent PopupManager and builds popups from the prefab, spawning one button per
 * NotificationButton, and each button relays clicks to the caller's UnityEvent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Pairs a button label with the event a click on that button should fire.
/// </summary>
public class NotificationButton
{
    public string text;
    public UnityEvent ev;
    public NotificationButton(string text, UnityEvent ev)
    {
        this.text = text;
        this.ev = ev;
    }
}

public class PopupManager : MonoBehaviour
{
    private static PopupManager instance;
    public GameObject popupPrefab;
    public Transform popupHolder;
    public GameObject buttonPref;
    public UnityEvent yesButton;
    public UnityEvent noButton;
    private void Awake()
    {
        // A second copy, e.g. from reloading a scene that holds one, destroys itself so the first
        // instance stays.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(transform.gameObject);
        }
    }
    public void InstantiatePopup(string title, string description, NotificationButton[] buttons, Vector2 scale)
    {
        GameObject m = Instantiate(popupPrefab,popupHolder);
        Popup p = m.GetComponent<Popup>();
        p.UpdateText(title,description);
        p.SetSize(scale);
        for(int i = 0; i < buttons.Length; i++)
        {
            GameObject k = Instantiate(buttonPref, p.buttonHolder);
            // The label is expected as a TMP_Text on the third child (index 2) of the button
            // prefab.
            k.transform.GetChild(2).GetComponent<TMP_Text>().text = buttons[i].text;
            // The button keeps an event of its own that invokes the caller's, so the listener
            // Popup adds in Start goes with the button.
            k.GetComponent<CustomButton>().ev.AddListener(buttons[i].ev.Invoke);
        }
    }
}
