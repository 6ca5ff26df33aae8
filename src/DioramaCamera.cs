/*
 * Moves a camera between poses by sliding position and rotation over a fixed time in a coroutine,
 * with Animating true while a slide runs. The pose at Start is kept so that ResetTransform can
 * return to it. With renderOnce set, Awake sizes the target texture to the screen, and a single
 * manual render happens once the Camera component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DioramaCamera : MonoBehaviour {
    private Vector3 position;
    private Quaternion rotation;
    private Camera cam;
    public bool renderOnce = false;
    /// <summary>
    /// Stays true until the one manual render has happened.
    /// </summary>
    private bool once = true;

    public bool Animating { get; private set; }

    #region MonoBehaviour callbacks
    private void Awake() {
        cam = GetComponent<Camera>();

        if (renderOnce) {
            cam.targetTexture.width = Screen.width;
            cam.targetTexture.height = Screen.height;
        }
    }

    private void Start() {
        position = transform.position;
        rotation = transform.rotation;
    }

    private void Update() {
        // Waits for the Camera component to be disabled before rendering, so the texture receives
        // one explicit frame.
        if (renderOnce && once && !cam.enabled) {
            cam.Render();
            once = false;
        }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Points the transform at lookAt from pos to read the resulting rotation, then restores both
    /// position and rotation so that nothing visibly moves.
    /// </summary>
    private Quaternion CalcRotationFromLookAt(Vector3 pos, Vector3 lookAt) {
        // store current rotation
        Quaternion currentRot = transform.rotation;

        // move camera to new pos
        Vector3 currentPos = transform.position;
        transform.position = pos;

        // store new rotation
        transform.LookAt(lookAt);
        Quaternion newRot = transform.rotation;

        transform.position = currentPos;
        transform.rotation = currentRot;

        return newRot;
    }

    public void SetPositionRotation(Vector3 pos, Quaternion rot) {
        Animating = true;

        StartCoroutine(SlideRoutine(transform.position, pos, transform.rotation, rot, 0.5f));
    }

    public void SetPositionLookAt(Vector3 pos, Vector3 lookAt, float zoom = 0f) {
        Animating = true;

        // get new rotation from lookAt
        Quaternion newRot = CalcRotationFromLookAt(pos, lookAt);

        // store current rotation
        Quaternion currentRot = transform.rotation;

        // calculate new pos from zoom
        transform.rotation = newRot;
         // Moves along the new forward axis, which points at lookAt, by zoom; e.g. pos (0,0,-10),
         // lookAt at the origin and zoom 2 give (0,0,-8).
         Vector3 newPos = pos + (transform.forward * zoom);

        // restore current rotation
        transform.rotation = currentRot;

        StartCoroutine(SlideRoutine(transform.position, newPos, transform.rotation, newRot, 0.5f));
    }

    public void ResetTransform() {
        Animating = true;

        StartCoroutine(SlideRoutine(transform.position, position, transform.rotation, rotation, 0.25f));
    }
    #endregion

    #region coroutines
    private IEnumerator SlideRoutine(Vector3 startPos, Vector3 endPos, Quaternion startRot, Quaternion endRot, float aTime) {
        // t grows by deltaTime/aTime each frame, so a 0.5 s slide at 60 fps takes about 30 frames.
        for (float t = 0f; t < 1; t += Time.deltaTime / aTime) {
            transform.position = Vector3.Lerp(startPos, endPos, t);
            transform.rotation = Quaternion.Lerp(startRot, endRot, t);

            yield return null;
        }

        // The loop stops before t reaches 1, so the end pose is set exactly here before Animating
        // clears.
        transform.position = endPos;
        transform.rotation = endRot;
        Animating = false;
    }
    #endregion

    #region static methods
    /// <summary>
    /// Objects tagged "Avatar" that lack an Avatar component are skipped; the result is sorted by
    /// ascending index.
    /// </summary>
    public static List<Avatar> FindAvatars() {
        List<Avatar> values = new List<Avatar>();
        GameObject[] avatars = GameObject.FindGameObjectsWithTag("Avatar");

        for (int i = 0; i < avatars.Length; i++) {
            Avatar avatar = avatars[i].GetComponent<Avatar>();

            if (avatar != null) {
                values.Add(avatar);
            }
        }

        values.Sort((Avatar a, Avatar b) => {
            return a.index.CompareTo(b.index);
        });

        return values;
    }
    #endregion
}
