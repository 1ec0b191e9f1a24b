/*
 * Loads the scene named in sceneName asynchronously once this component starts, replacing the open
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class ASyncLoader : MonoBehaviour
{
    public string sceneName;

    private void Start()
    {
        StartCoroutine(LoadSceneASync(sceneName));
    }

    private IEnumerator LoadSceneASync(string sceneName)
    {
        var loadOperation = SceneManager.LoadSceneAsync(sceneName);
        // Yields once per frame until the load finishes.
        while (!loadOperation.isDone)
        {
            yield return null;
        }
    }
}
