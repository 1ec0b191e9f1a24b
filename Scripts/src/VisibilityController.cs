/*
 * Each frame, builds a box from the canvas's world position and scaled rect size and tests it
 * against the main camera's frustum; once it is in view while a MapPlayer exists, this component
 * disables itself and the checks stop.
 */
using UnityEngine;

public class VisibilityController : MonoBehaviour
{
    private Canvas objectCanvas;

    private Camera mainCamera;

    void Start()
    {
        // Camera.main is read only once, here; if it is null, Update never does anything.
        mainCamera = Camera.main;

        objectCanvas = GetComponent<Canvas>();
    }

    void Update()
    {
        if (mainCamera != null && objectCanvas != null)
        {
            Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);

            RectTransform uiTransform = objectCanvas.GetComponent<RectTransform>();
            Bounds objectBounds = new Bounds(uiTransform.position, Vector3.Scale(uiTransform.rect.size, uiTransform.lossyScale));

            // Check if the object is in view of the camera or not
            if (GeometryUtility.TestPlanesAABB(frustumPlanes, objectBounds) && FindObjectOfType<MapPlayer>() != null)
            {
                // Disable the render script
                this.enabled = false;
            }
        }
    }
}
