/*
 * Shows one saved map in a list and handles its per-entry actions. Start looks up the map's info
 * by the name in its text and loads that map's background from disk, falling back to the user
 * theme's background when the map has no such file. Deleting asks first through a popup whose Yes
 * and No buttons raise the inspector events. While the popup is open, the InputRecorder's maps
 * back button stays off until DeleteMap or Cancel turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using DalsaVia;
using SoldeNix;

public class MapContent : MonoBehaviour
{
    public TMP_Text mapNameText;
    public Image mapBackground;

    private InputRecorder inputRecorder;

    public UnityEvent deleteMapEvent;
    public UnityEvent cancelEvent;

    void Start()
    {
        // Cached here because EditMap uses it directly; if no InputRecorder exists at Start,
        // EditMap fails on a null reference.
        inputRecorder = FindObjectOfType<InputRecorder>();

        MapInfo info = MapManager.LoadMapInfo(mapNameText.text);
        if (File.Exists(info.GetBackgroundPath()))
        {
            // The map's own background wins, and the return skips the theme fallback.
            StartCoroutine(GetAndSetImage(info.GetBackgroundPath()));
            return;
        }
        ThemeInfo theme = ThemeManager.LoadUserThemeInfo();
        StartCoroutine(GetAndSetImage(ThemePaths.GetBackgroundPath(theme)));
    }

    public void DeleteMapPopup()
    {
        FindObjectOfType<PopupManager>().InstantiatePopup("Are you sure?", "Do you want to delete this map?", new NotificationButton[] { new NotificationButton("Yes", deleteMapEvent), new NotificationButton("No", cancelEvent) }, new Vector2(700, 350));
        if (FindObjectOfType<InputRecorder>() != null)
        {
            FindObjectOfType<InputRecorder>().backButtonMaps.enabled = false;
        }
    }

    public void DeleteMap()
    {
        MapManager.DeleteMap(mapNameText.text);
        if (FindObjectOfType<InputRecorder>() != null)
        {
            FindObjectOfType<InputRecorder>().backButtonMaps.enabled = true;
        }
    }

    public void EditMap()
    {
        inputRecorder.mapName = mapNameText.text;
        inputRecorder.EnterEditor();
    }

    IEnumerator GetAndSetImage(string path)
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture("file://" + path);
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            Texture2D t = DownloadHandlerTexture.GetContent(request);
            var sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
            mapBackground.sprite = sprite;
        }
    }

    public void Cancel()
    {
        if (FindObjectOfType<InputRecorder>() != null)
        {
            FindObjectOfType<InputRecorder>().backButtonMaps.enabled = true;
        }
    }
}
