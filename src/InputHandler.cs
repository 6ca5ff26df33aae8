/*
 * Routes UI pointer, scroll and keyboard input to the camera and the target picker while Active is
 * set; Init must run first to find the main camera's CameraScript and the TargetPicker-tagged
 * object. Left presses and releases reach the picker, left drags are offered to the picker before
 * the camera, right drags rotate and the wheel zooms. Update tracks two-finger touches, which
 * suppress pointer handling, and pans with the keyboard axes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class InputHandler
    : MonoBehaviour
    , IPointerDownHandler
    , IPointerUpHandler
    , IDragHandler
    , IScrollHandler
{
    public float refWidth = 800;
    public float refHeight = 480;

    private TargetPicker targetPicker;
    private Camera cam;
    private CameraScript cameraScript;

    private bool twoFinger;

    //  enable/disable
    private bool active;
    public bool Active
    {
        get { return active; }
        set { active = value; }
    }

    private Vector3 lastPosition;

    public void Init()
    {
        cam = Camera.main;
        cameraScript = cam.gameObject.GetComponent<CameraScript>();
        targetPicker = GameObject.FindGameObjectWithTag("TargetPicker").GetComponent<TargetPicker>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!active) { return; }
        var position = new Vector3(eventData.position.x, eventData.position.y);
        if (!twoFinger && eventData.button == PointerEventData.InputButton.Left)
        {
            targetPicker.OnPointerDown(position);
        }
        lastPosition = position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!active) { return; }
        var position = new Vector3(eventData.position.x, eventData.position.y);
        if (!twoFinger && eventData.button == PointerEventData.InputButton.Left)
        {
            // The camera sees the release first; the target picker gets it only when InputUp
            // returns false.
            if (!cameraScript.InputUp(position))
            {
                targetPicker.OnPointerUp(position);
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!active) { return; }
        var position = new Vector3(eventData.position.x, eventData.position.y);
        if (!twoFinger)
        {
            // Delta is last minus current, scaled to the refWidth by refHeight size; with refWidth
            // 800 a 10-pixel move on a 1600-pixel-wide screen becomes 5.
            var delta = lastPosition - position;
            delta.x *= refWidth / Screen.width;
            delta.y *= refHeight / Screen.height;
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (!targetPicker.OnDrag(position))
                {
                    cameraScript.InputDrag(delta);
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                cameraScript.Rotate(-delta.x);
            }
        }
        // Updated even during two-finger gestures, so the next single-finger drag starts from the
        // latest point.
        lastPosition = position;
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (!active) { return; }
        // One wheel notch up, scrollDelta.y of 1, becomes Zoom(-10).
        cameraScript.Zoom(eventData.scrollDelta.y * -1f * 10);
    }

    void Update()
    {
        // twoFinger turns on at exactly two touches and clears only when all touches are lifted,
        // so lifting one finger of two keeps pointer handling blocked.
        if (Input.touchCount == 2)
        {
            twoFinger = true;
        }
        else if (Input.touchCount == 0)
        {
            twoFinger = false;
        }

        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");
        if (active && (h != 0 || v != 0))
        {
            cameraScript.Pan(new Vector2(h * 10, v * 10));
        }
    }
}
