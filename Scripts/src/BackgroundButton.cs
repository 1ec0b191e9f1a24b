/*
 * Previews a local image file on a button and, when clicked, stores its path in the scene's
 * Settings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;

public class BackgroundButton : MonoBehaviour
{
    public string path;
    public GameObject loadingIcon;

    public void SetBackground()
    {
        // The path is stored before the apply button is shown and the background panel is passed
        // to ClosePanel2.
        FindObjectOfType<Settings>().bgPath = path;
        FindObjectOfType<Settings>().applyButton.SetActive(true);
        FindObjectOfType<Settings>().ClosePanel2(FindObjectOfType<Settings>().bgPanel);
    }

    private void Start()
    {
        StartCoroutine(GetSpriteFromBackgroundPath(path));
    }

    private IEnumerator GetSpriteFromBackgroundPath(string backgroundPath)
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture("file://" + backgroundPath);
        yield return request.SendWebRequest();
        // On failure the loading icon stays visible.
        if (request.isNetworkError || request.isHttpError)
            yield break;

        Texture2D webTexture = DownloadHandlerTexture.GetContent(request);
        if (webTexture == null)
            yield break;

        Rect rect = new Rect(0, 0, webTexture.width, webTexture.height);
        Sprite newBackgroundSprite = Sprite.Create(webTexture, rect, Vector2.one * 0.5f);
        transform.GetChild(0).GetComponent<Image>().sprite = newBackgroundSprite;
        loadingIcon.SetActive(false);
    }
}
