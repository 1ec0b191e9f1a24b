/*
 * Drives one modal popup: on Start it fades its UI graphics in and hooks ClosePanel onto
 * CustomButton events, and on close it fades out and destroys itself after 0.15 s. PopupManager
 * fills its text, size and buttons right after instantiating it, before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text description;
    public Transform buttonHolder;
    public RectTransform panel;
    void Start()
    {
        OpenPanel();
        // Every active CustomButton in the scene is hooked, not only this popup's; the ones
        // PopupManager spawned already exist because Start runs after InstantiatePopup returns.
        foreach(CustomButton b in FindObjectsOfType<CustomButton>())
        {
            b.ev.AddListener(ClosePanel);
        }
    }
    void OnDestroy()
    {
        // The listeners go with the popup, so no button calls a destroyed one.
        foreach(CustomButton b in FindObjectsOfType<CustomButton>())
        {
            b.ev.RemoveListener(ClosePanel);
        }
    }

    public void UpdateText(string tit,string desc)
    {
        title.text = tit;
        description.text = desc;
    }
    public void SetSize(Vector2 scale)
    {
        panel.sizeDelta = scale;
    }
    public void OpenPanel()
    {
        // Alpha is set to 0 instantly first so the fade to 1 starts from invisible; passing true
        // makes the fade ignore time scale.
        FadeMenu(0f, transform,0f);
        gameObject.SetActive(true);
        FadeMenu(1f, transform, .15f);
    }
    public void ClosePanel()
    {
        // Snaps to opaque, then fades out over the same 0.15 s that DestroyAfterFade waits before
        // destroying the object.
        FadeMenu(1f, transform, 0f);
        gameObject.SetActive(true);
        FadeMenu(0f, transform, .15f);
        StartCoroutine(DestroyAfterFade());
    }
    void FadeMenu(float alpha, Transform t, float time)
    {
        var graphics = t.GetComponentsInChildren<Graphic>();
        foreach (var graphic in graphics)
        {
            graphic.CrossFadeAlpha(alpha, time, true);
        }
    }
    IEnumerator DestroyAfterFade()
    {
        yield return new WaitForSeconds(.15f);
        Destroy(this.gameObject);
    }
}
