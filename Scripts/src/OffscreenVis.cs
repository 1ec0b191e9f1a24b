using UnityEngine;

/// <summary>
/// Hides the renderer off camera. Rendering is forced off rather than the renderer disabled,
/// because Unity stops calling OnBecameVisible on a disabled renderer.
/// </summary>
public class OffscreenVis : MonoBehaviour
{
    private void OnBecameVisible() {
        if(GetComponent<Renderer>() != null) {
            GetComponent<Renderer>().forceRenderingOff = false;
        }
    }

    private void OnBecameInvisible() {
        if(GetComponent<Renderer>() != null) {
            GetComponent<Renderer>().forceRenderingOff = true;
        }
    }
}
