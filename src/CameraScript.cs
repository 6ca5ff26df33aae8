/*
 * Orbiting camera that looks at a target point from a pitch, yaw angle and distance, driven by
 * drag, two-finger pinch and twist, and scripted moves. Input handlers and setters change
 * targetPosition, pitch, angle and distance, and LateUpdate then moves the transform toward that
 * pose through UpdatePosition. It eases by elapsed time while animating and snaps otherwise. A
 * coroutine waits until UpdatePosition reports no movement and then runs the caller's callback.
 * The user fields keep the last view the player chose, so Reset or SetTarget can return to it.
 * Once motion settles, the Map is given the camera's sight line.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class CameraScript : MonoBehaviour {

	public GameObject target = null;

	public float pitch = 0;
	public float angle = 0;
	public float distance = 10;
	public float dragSpeed = 0.5f;
	public float zoomSpeed = 0.125f;
	public float rotateSpeed = 0.125f;
	public float minDistance = 25;
	public float maxDistance = 40;
	public Vector3 limits = new Vector3(75, 0, 75);

	public LayerMask mask;
	public float stopThreshold = 0.01f;
	public float dragThreshold = 0.01f;
	public float pinchThreshold = 0.01f;
	public float rotateThreshold = 0.01f;
	/// <summary>
	/// Point the camera orbits and looks at; its x and z are kept within plus or minus limits by
	/// LimitTargetPosition, while y is left as set.
	/// </summary>
	[ReadOnly]
	[SerializeField]
	Vector3 targetPosition = Vector3.zero;
	Quaternion targetRotation = Quaternion.identity;
	
	/// <summary>
	/// Last pitch, angle, distance and position chosen through input or SetAngle, restored by Reset
	/// and SetTarget; SetPitch and SetDistance change the view without touching them.
	/// </summary>
	private float userPitch;
	private float userAngle;
	private float userDistance;
	private Vector3 userPosition = Vector3.zero;
	private bool animating = false;
	public float lerpTime = 1;	
	public bool invertDragX = false;
	public bool invertDragY = false;
	/// <summary>
	/// Seconds since the current move began, capped at lerpTime in Update; the easing functions
	/// divide it by lerpTime, so they reach 1 when a move should be done.
	/// </summary>
	private float currentTime = 0f;
	private bool panning = false;
	/// <summary>
	/// updating stays true while UpdatePosition still moves the camera; dirty stays set until
	/// LateUpdate has told the map about the settled view.
	/// </summary>
	private bool updating = false;
	private bool dirty = false;
	
	public float refWidth = 800;
	public float refHeight = 480;
	
	Vector3 offset = Vector3.zero;
	
	Coroutine lerpRoutine;
	Vector3 currentPosition = Vector3.zero;
	
	Map map;

	public void SetTime(float t)
	{
		// Clamped to the range 0 to 1 seconds of elapsed move time.
		currentTime = Mathf.Max(0, Mathf.Min(1, t));
	}

	public void SetAngle(float a)
	{
		angle = a;
		currentTime = 0;
		userAngle = angle;
		UpdateRotation();
	}

	public Vector3 GetTargetPosition()
	{
		return targetPosition;
	}
	
	void Awake()
	{
		// Saved player settings override the inspector speeds, which act as defaults when no key
		// is stored.
		dragSpeed = PlayerPrefs.GetFloat("cameraDragSpeed", dragSpeed);
		rotateSpeed = PlayerPrefs.GetFloat("cameraRotateSpeed", rotateSpeed);
		zoomSpeed = PlayerPrefs.GetFloat("cameraZoomSpeed", zoomSpeed);
		
		userPitch = pitch;
		userAngle = angle;
		userDistance = distance;
		UpdateRotation();
		transform.rotation = targetRotation;
		// Requires an object tagged Map that carries a Map component in the scene.
		map = GameObject.FindGameObjectWithTag("Map").GetComponent<Map>();
	}
	
	void Start()
	{
		// animating is still false here, so the camera snaps straight to its starting pose.
		UpdatePosition();
	}
	
	public bool InView(Vector3 position)
	{
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(position);
	    // A negative z means the point lies behind the camera.
	    if (screenPoint.z < 0) {
	        return false;
	    }
	    if (screenPoint.x > 0 && screenPoint.x < Screen.width &&
	        screenPoint.y > 0 && screenPoint.y < Screen.height)
	    {
	        return true;
	    }
	     
	    return false;
	}
	
	public void SetTarget(GameObject target, UnityAction callback = null)
	{
		offset = new Vector3(0, 3, 0);
		// The vector overload clears this.target, so the object is assigned after that call, which
		// lets LateUpdate follow it.
		SetTarget(target.transform.position + offset, callback);
		this.target = target;
	}

	public void SetTarget(Vector3 target, UnityAction callback = null)
	{
		this.target = null;
		targetPosition = target;
		LimitTargetPosition();
		userPosition = targetPosition;
		// Restores the player's last pitch, angle and distance and eases there from time zero.
		animating = true;
		currentTime = 0;
		pitch = userPitch;
		angle = userAngle;
		distance = userDistance;
		
		StartLerpRoutine(callback);
		UpdateRotation();
	}
	
	public void SetPitch(float p)
	{
		pitch = p;
		currentTime = 0;
		UpdateRotation();
	}

	public void SetDistance(float dist)
	{
		distance = dist;
		currentTime = 0;
	}
	
	public void Reset()
	{
		targetPosition = userPosition;
		pitch = userPitch;
		angle = userAngle;
		distance = userDistance;
		currentTime = 0;
		StartLerpRoutine();
		UpdateRotation();
	}
	
	void UpdateRotation()
	{
		targetRotation = Quaternion.Euler(pitch, angle, 0);
	}
	
	void UpdatePosition()
	{
		// Cleared first, so the lerp coroutine sees false once rotation is within 0.1 degrees and
		// position within 0.01 units.
		updating = false;
		currentPosition = targetPosition;
		if(Quaternion.Angle(transform.rotation, targetRotation) > 0.1f)
		{
			updating = true;
			dirty = true;
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, animating ? EaseOut() : 1.0f);
		}
		
		// The camera sits distance units back along its own view direction, e.g. forward
		// (0,-0.6,0.8) with distance 30 puts it 18 above and 24 behind the target.
		Vector3 pos = currentPosition - transform.forward * distance;
		if(Vector3.Distance(transform.position, pos) > 0.01f)
		{
			updating = true;
			dirty = true;
			// EaseOut returns currentTime/lerpTime, so each frame covers that fraction of the
			// remaining gap and lands exactly once currentTime reaches lerpTime.
			transform.position = Vector3.Lerp(transform.position, pos, animating ? EaseOut() : 1.0f);
		}
	}
	
	void LimitTargetPosition()
	{
		targetPosition.x = Mathf.Clamp(targetPosition.x, -limits.x, limits.x);
		targetPosition.z = Mathf.Clamp(targetPosition.z, -limits.z, limits.z);
	}
	
	public void InputDrag(Vector2 deltaPosition)
	{
		// Moves below the threshold are ignored, so a tap does not count as a drag.
		if(deltaPosition.magnitude > dragThreshold)
		{
			Pan(deltaPosition);
			animating = false;
			panning = true;
		}
	}
	
	/// <summary>
	/// Returns true once after a drag, so the caller can tell a drag release from a tap.
	/// </summary>
	public bool InputUp(Vector2 inputPosition)
	{
		if(panning)
		{
			panning = false;
			return true;
		}
		return false;
	}
	
	void Update()
	{
		currentTime = Mathf.Min(currentTime + Time.deltaTime, lerpTime);
		
		// Only exactly two touches drive pinch zoom and twist rotation, and both can apply in the
		// same frame.
		if(Input.touchCount == 2)
		{
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);
			
			Vector2 currentPosZero = touchZero.position;
			// Touches and their deltas are scaled to an 800x480 reference, so pinch and rotate speed
			// do not depend on screen resolution.
			currentPosZero.x *= refWidth / Screen.width;
			currentPosZero.y *= refHeight/ Screen.height;
			Vector2 currentPosOne = touchOne.position;
			currentPosOne.x *= refWidth / Screen.width;
			currentPosOne.y *= refHeight / Screen.height;
			 
			Vector2 prevTouchZeroPos = currentPosZero - new Vector2(touchZero.deltaPosition.x * refWidth / Screen.width, touchZero.deltaPosition.y * refHeight / Screen.height);
			Vector2 prevTouchOnePos = currentPosOne - new Vector2(touchOne.deltaPosition.x * refWidth / Screen.width, touchOne.deltaPosition.y * refHeight / Screen.height);

			float prevTouchesDistance = (prevTouchZeroPos - prevTouchOnePos).magnitude;
			float currentTouchesDistance = (currentPosZero - currentPosOne).magnitude;

			// Fingers moving apart give a negative value, which shrinks distance in Zoom.
			float zoom = prevTouchesDistance - currentTouchesDistance;
			if(Mathf.Abs(zoom) > pinchThreshold)
				Zoom(zoom);
				
			float currentAngle = Angle(currentPosZero, currentPosOne);
			float prevTouchesAngle = Angle(prevTouchZeroPos, prevTouchOnePos);
			// DeltaAngle wraps across 0/360, e.g. 350 to 10 gives 20 rather than -340.
			float angleDelta = Mathf.DeltaAngle(prevTouchesAngle, currentAngle);

			if(Mathf.Abs(angleDelta) > rotateThreshold)
				Rotate(angleDelta);
		}
	}
	
	public void Pan(Vector2 delta)
	{
		Camera cam = Camera.main;
		
		Vector3 r = cam.transform.right;
	    Vector3 u = cam.transform.up;
	    Vector3 f = cam.transform.forward;
		
		delta *= dragSpeed;
		// n is 0 at minDistance and 1 at maxDistance, so with 25 and 40 a distance of 32.5 gives n
		// 0.5 and pans 1.5 times as far.
		float n = (distance - minDistance) / (maxDistance - minDistance);
		delta += delta * n;
		delta.x = invertDragX ? -delta.x : delta.x;
		delta.y = invertDragY ? -delta.y : delta.y;
		// Horizontal drag moves the target against the camera's right vector; vertical drag moves
		// only x and z along up plus forward.
		targetPosition.x += -r.x * delta.x;
		targetPosition.y += -r.y * delta.x;
		targetPosition.z += -r.z * delta.x;
		targetPosition.x += (u.x + f.x) * delta.y;
		targetPosition.z += (u.z + f.z) * delta.y;
		LimitTargetPosition();
		userPosition = targetPosition;
		animating = false;
	}
	
	public void Zoom(float delta)
	{
		distance += delta * zoomSpeed;
		// Clamped here, and the result becomes the player's remembered distance.
		distance = Mathf.Clamp(distance, minDistance, maxDistance);
		animating = false;
		userDistance = distance;
	}
	
	public void Rotate(float delta)
	{
		angle += delta * rotateSpeed;
		animating = false;
		userAngle = angle;
		UpdateRotation();
	}

    public static float Angle(Vector2 pos1, Vector2 pos2)
    {
    	// Gives the direction from pos1 to pos2 counterclockwise from +x in 0 to 360.
    	// Vector2.Angle is unsigned and cross.z equals -from.y, so for (0,-1) the 90 becomes 270.
    	Vector2 from = pos2 - pos1;
    	Vector2 to = new Vector2(1, 0);
         
        float result = Vector2.Angle(from, to);
        Vector3 cross = Vector3.Cross(from, to);
         
        if (cross.z > 0) {
            result = 360f - result;
        }

        return result;
	}
	
	public void FocusFire(Character character, Vector3 b)
	{
	}
	
	public void FocusFire(Vector3 a, Vector3 b, UnityAction callback = null)
	{
		// Aims at the midpoint of a and b. The pose is found by moving the transform 3.5 above a,
		// facing the midpoint, then 12 units back. Its rotation and distance become targets, and
		// the transform is restored so the move eases.
		Vector3 dir = b - a;
		Vector3 pos = a + dir * 0.5f;
		
		target = null;
		targetPosition = pos;
		LimitTargetPosition();
		animating = true;
		
		Vector3 oldPos = transform.position;
		Quaternion oldRot = transform.rotation;
		
		transform.position = a + new Vector3(0, 3.5f, 0);
		transform.LookAt(pos);
		transform.position -= transform.forward * 12;
		distance = Vector3.Distance(pos, transform.position);
		targetRotation = transform.rotation;
		
		transform.position = oldPos;
		transform.rotation = oldRot;

		currentTime = 0;
		
		StartLerpRoutine(callback);
	}

	void StartLerpRoutine(UnityAction callback = null) 
	{
		// Only one callback waits at a time; a new move stops the previous coroutine, so its
		// callback never runs.
		if(lerpRoutine != null)
			StopCoroutine(lerpRoutine);
		
		// Set here so the coroutine does not finish before the next UpdatePosition has run.
		updating = true;
		lerpRoutine = StartCoroutine(LerpFinished(callback));
	}
	
	IEnumerator LerpFinished(UnityAction callback = null)
	{
		while(updating)
		{
			yield return null;
		}
		
		Debug.Log("camera finished lerping");
		
		if(callback != null)
		{
			callback();
		}
	}
	
	void LateUpdate()
	{
		// The object is followed only while a scripted move runs; any pan, zoom or rotate clears
		// animating and stops following.
		if(target != null && animating)
		{
			targetPosition = target.transform.position + offset;
			LimitTargetPosition();
		}
		
		UpdatePosition();
		
		// Runs once per settled move; the map gets the sight line from the camera to a point 2.5
		// above the target, limited to the Ghost layer.
		if(!updating && dirty)
		{
			Vector3 point = currentPosition + new Vector3(0, 2.5f, 0);
			map.UpdateGhostChecker(point);
			map.HideMapPieces(transform.position, point - transform.position, transform.rotation, Vector3.Distance(transform.position, currentPosition + new Vector3(0, 2.5f, 0)), LayerMask.GetMask("Ghost"));
			dirty = false;
		}
	}
	
	float Lerp()
	{
		// Sine ease-out: half the time gives sin(π/4), about 0.71.
		float t = currentTime / lerpTime;
		t = Mathf.Sin(t * Mathf.PI * 0.5f);
		return t;
	}
	
	float EaseIn()
	{
		float t = currentTime / lerpTime;
		// Cosine ease-in: half the time gives about 0.29.
		t = 1 - Mathf.Cos(t * Mathf.PI * 0.5f);
		return t;
	}
	
	float Exp()
	{
		float t = currentTime / lerpTime;
		// Quadratic: half the time gives 0.25.
		return t * t;
	}
	
	float EaseOut()
	{
		// Linear ratio of elapsed time, used by UpdatePosition as the per-frame blend.
		float t = currentTime / lerpTime;
		return t;
	}
	
	float SmoothStep()
	{
		float t = currentTime / lerpTime;
		// Smoothstep: slow at both ends and 0.5 at half time.
		t = t*t * (3f - 2f*t);
		return t;
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		// Editor marker at the point the camera orbits.
		Gizmos.DrawWireSphere(currentPosition, 0.5f);
	}
}
