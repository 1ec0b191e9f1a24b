/*
 * Turns a key's Canvas, KeyAnimations and KeyEditor off while the key is outside the main camera's
 * view, and back on when it returns. The renderer visibility callbacks and a 0.1 s real-time check
 * of the canvas bounds against the camera frustum both apply this rule. KeyAnimations stays
 * enabled while its hit flag is set, and an open KeyEditor menu is closed when the key leaves
 * view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OldVisibilityController : MonoBehaviour
{
    Canvas objectCanvas;

    KeyAnimations keyAnims;

    KeyEditor keyEdit;
    
    Camera mainCamera;

    private void Start() {
        objectCanvas = GetComponent<Canvas>();

        keyAnims = GetComponent<KeyAnimations>();

        keyEdit = GetComponent<KeyEditor>();

        mainCamera = Camera.main;

        StartCoroutine(UpdateCo());
    }

    private void OnBecameVisible() {
        if(objectCanvas != null) {
            objectCanvas.enabled = true;
            keyAnims.enabled = true;
            keyEdit.enabled = true;
        }
    }

    private void OnBecameInvisible() {
        if(objectCanvas != null) {
            objectCanvas.enabled = false;

            if(keyAnims.hit == false) {
                keyAnims.enabled = false;
            }

            keyEdit.enabled = false;

            if(GetComponent<KeyEditor>().menu.active == true) {
                GetComponent<KeyEditor>().ToggleMenu();
            }
        }
    }

    IEnumerator UpdateCo() {
        yield return new WaitForSecondsRealtime(0.1f);

        if(mainCamera != null && objectCanvas != null) {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(mainCamera);

            RectTransform rect = objectCanvas.GetComponent<RectTransform>();
            // The bounds use the rect's world position and its size scaled by lossyScale: a 100 ×
            // 50 rect at scale 0.01 gives 1 × 0.5 world units.
            var bounds = new Bounds(rect.position, Vector3.Scale(rect.rect.size, rect.lossyScale));

            var visible = GeometryUtility.TestPlanesAABB(planes, bounds);

            objectCanvas.enabled = visible;

            if(keyAnims.hit == false) {
                keyAnims.enabled = visible;
            }
            
            keyEdit.enabled = visible;

            if(visible == false && GetComponent<KeyEditor>().menu.active == true) {
                GetComponent<KeyEditor>().ToggleMenu();
            }
        }

        StartCoroutine(UpdateCo());
    }
}
