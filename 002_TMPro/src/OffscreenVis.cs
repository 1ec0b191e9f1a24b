using UnityEngine;

/// <summary>
/// Hides the renderer off camera. Unity stops calling OnBecameVisible on a disabled renderer, so
/// the disable may not reverse.
/// </summary>
public class OffscreenVis : MonoBehaviour
{
    private void OnBecameVisible() {
        if(GetComponent<Renderer>() != null) {
            GetComponent<Renderer>().enabled = true;
        }
    }

    private void OnBecameInvisible() {
        if(GetComponent<Renderer>() != null) {
            GetComponent<Renderer>().enabled = false;
        }
    }
}
