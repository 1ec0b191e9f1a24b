/*
 * Eases a ScrollRect's vertical position toward a target that the mouse wheel or a left-button
 * drag sets, and only while the pointer is over UI. Enabling one instance sets active to false on
 * every SmoothScroll listed in scrolls, and disabling it sets them back to true, so those ignore
 * wheel and drag input in the meantime. Content height scales each step, so taller content moves
 * by smaller normalized amounts. With scroll false, Start returns before reading the height, so
 * Update never scrolls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SmoothScroll : MonoBehaviour
{
    private ScrollRect scrollRect;
    private float targetScrollPosition;
    private float currentVelocity;
    private bool isDragging;
    private float contentHeight;
    public SmoothScroll[] scrolls;
    public float scrollSpeed = 40f; 
    public float smoothTime = 0.075f;
    public bool active = true;
    public bool scroll = true;

    private void Start()
    {
        if (!scroll)
        {
            return;
        }

        scrollRect = GetComponent<ScrollRect>();
        contentHeight = scrollRect.content.sizeDelta.y; 
        // The target and position start above the top end; Clamp01 brings the target down to at
        // most 1 on the first step.
        targetScrollPosition = 1.5f; 
        scrollRect.verticalNormalizedPosition = 1.5f;
    }

    private void Update()
    {
        // Re-read every frame until it is non-zero, because the scroll deltas below divide by it;
        // until then nothing scrolls.
        if(scroll && contentHeight == 0)
        {
            contentHeight = scrollRect.content.sizeDelta.y;
        }
        if(contentHeight == 0)
        {
            return;
        }

        HandleScrolling();
        HandleDragging();
    }

    void HandleScrolling()
    {
        if (isDragging || !active || !scroll || !EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        float scrollY = Input.GetAxis("Mouse ScrollWheel") * scrollSpeed;

        // The wheel axis is scaled by scrollSpeed twice: a notch reading 0.1 with speed 40 gives
        // scrollY 4, then 40 * 4 / 800 = 0.2 for content 800 units tall.
        float scrollDelta = scrollSpeed * scrollY / contentHeight;
        targetScrollPosition = Mathf.Clamp01(targetScrollPosition + scrollDelta);

        float scrollPosition = scrollRect.verticalNormalizedPosition;
        // SmoothDamp covers only one frame's share of the distance and carries currentVelocity
        // between frames; because this runs only over UI and not while dragging, a target set by a
        // drag is eased toward after the button is released.
        scrollPosition = Mathf.SmoothDamp(scrollPosition, targetScrollPosition, ref currentVelocity, smoothTime);

        scrollRect.verticalNormalizedPosition = scrollPosition;
    }

    void HandleDragging()
    {
        if (!scroll)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            isDragging = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        if (isDragging && Input.GetMouseButton(0) && active && EventSystem.current.IsPointerOverGameObject())
        {
            float scrollY = Input.GetAxis("Mouse Y"); 
            float scrollDelta = scrollSpeed * scrollY / contentHeight;
            // Subtracted because normalized 1 is the top: moving the mouse up lowers the target,
            // so the content follows the pointer.
            targetScrollPosition = Mathf.Clamp01(targetScrollPosition - scrollDelta); 
        }
    }

    void OnEnable()
    {
        if(scrolls != null)
        {
            foreach (SmoothScroll scroll in scrolls)
            {
                scroll.active = false;
            }
        }
        // Start runs again on every enable, which re-reads the content height and resets the
        // position.
        Start();
    }

    void OnDisable()
    {
        if (scrolls != null)
        {
            foreach (SmoothScroll scroll in scrolls)
            {
                scroll.active = true;
            }
        }
    }
}
