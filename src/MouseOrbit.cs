/*
 * Orbit camera around a target, driven by mouse drags, shift plus arrow keys, and the scroll
 * wheel. Update collects mouse movement, clamps zoom and in edit mode switches orbiting on and
 * off, while FixedUpdate spends the collected movement on rotation, eases the camera toward its
 * goal and then clears it. Zoom distances are static, so every instance shares them: distance for
 * the primary camera mode, distance2 for orbit mode. The static always and never flags force orbit
 * starts or freeze the camera and are reset in Awake.
 */
using UnityEngine;

public class MouseOrbit : MonoBehaviour
{
	public Transform target;
	public static float distance;
	public static float distance2;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	
	public float lerpamount_pos = 20.0f;
	public float lerpamount_rot = 20.0f;
	
	public float mousesensitivity = 2.0f;
	public static float wheelsensitivity = 3.0f;
	
	public bool useMeshBounds = true;
	public Vector3 offset = Vector3.zero;
	
	protected Quaternion rotation;
	
	protected static bool _active = false;
	
	public Voxel voxel;
	
	public static bool IsActive {
		get { return _active; }
	}
	
	public void activate() {
		rotation = transform.rotation;
		_active = true;
	}
	
	public void SetRotation(Quaternion _rotation) {
		rotation = _rotation;
	}
	
	/// <summary>
	/// Inside the in-game editor, orbiting stays on while play is stopped. Otherwise it turns off
	/// and can record Time.time as the camera transition start.
	/// </summary>
	public void deactivate(bool settransitiontime) {
		
		if (Voxel.IsInGameEditor()) {
			if (!voxel.GetComponent<InGameEditor>().isplaying) {
				return;
			}
		}
		
		_active = false;
		if (settransitiontime) {
			CameraManager.transitiontime = Time.time;
		}
	}

	public static bool always = false;
	public static bool never = false;
	
	/// <summary>
	/// Statics outlive scene loads, so the override flags are cleared on each new scene.
	/// </summary>
	void Awake() {
		always = false;
		never = false;
	}
	
	// Use this for initialization
	void Start () {
		
		_active = false;
		if (rigidbody)
			rigidbody.freezeRotation = true;
		
		if (Voxel.IsInGameEditor()) {
			activate();
		}
	}
	
	/// <summary>
	/// Mouse movement summed over all frames since the last FixedUpdate.
	/// </summary>
	float maccx = 0, maccy = 0;
	
	// Update is called once per frame
	void Update () {
		
		AccumMouse();

		// Scroll zoom is only read in the Unity editor; each distance is clamped to its mode's
		// limits.
		if (UnityEngine.Application.isEditor) {
			if (voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Orbit) {
				float mindist = voxel.level.cameraconfig.minzoom_orbit;
				float maxdist = voxel.level.cameraconfig.maxzoom_orbit;
				distance2 = Mathf.Clamp(distance2 - Input.GetAxis("Mouse ScrollWheel") * wheelsensitivity, mindist, maxdist);
			} else {
				float mindist = voxel.level.cameraconfig.minzoom_primary;
				float maxdist = voxel.level.cameraconfig.maxzoom_primary;
				distance = Mathf.Clamp(distance - Input.GetAxis("Mouse ScrollWheel") * wheelsensitivity, mindist, maxdist);
			}
		}
		
		if (VoxelEditor.editmode) {

			bool val = false;
			// A click that hits nothing starts orbiting, so clicks on geometry stay free for
			// editing; always skips the click requirement.
			if (MouseOrbit.always || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
				Ray ray = Camera.mainCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				bool hitsomething = Physics.Raycast(ray, out hit, 100.0F);
				
				if (!hitsomething)
					val = true;
			}
			if (!VoxelEditor.editmode) {
				if (Input.GetKeyDown(KeyCode.RightShift) ||
				    Input.GetKeyDown(KeyCode.LeftShift)) {
					val = true;
				}
			}
			
			if (val) {
				activate();
			}
			
			// Releasing either mouse button or shift ends orbiting.
			if (Input.GetMouseButtonUp(0) ||
			    Input.GetMouseButtonUp(1) ||
			    Input.GetKeyUp(KeyCode.RightShift) ||
			    Input.GetKeyUp(KeyCode.LeftShift)
			    ) {
				deactivate(true);
			}
		}
	}
	
	private void AccumMouse() {
		maccx += Input.GetAxis("Mouse X");
		maccy += Input.GetAxis("Mouse Y");
	}
	
	/// <summary>
	/// Per axis the larger of mouse and arrow input wins. For example, maccx = 5 gives 2 * 5 * 0.02
	/// = 0.2, beating an arrow value of 1 * 0.016, so x = 0.2 * 250 = 50 degrees. Input is zero
	/// while zooming out or without a target.
	/// </summary>
	protected Vector2 GetInput() { //get mouse and arrow "joystick" input
		float x = 0;
		float y = 0;
		
		if (!OrbManager.ZoomingOut && target) {
			bool mouse_orbitting_enabled = (VoxelEditor.editmode || Voxel.IsInGameEditor()) && (Input.GetMouseButton(0) || Input.GetMouseButton(1));
			bool arrow_rotating_enabled = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
			
			if (Voxel.IsInGameEditor()) {
				if (!voxel.GetComponent<InGameEditor>().isplaying) //editor stopped
					arrow_rotating_enabled = true;
			}
			
			float d_mouse_x = mousesensitivity * (mouse_orbitting_enabled ? maccx * 0.02f : 0);
			float d_mouse_y = mousesensitivity * (mouse_orbitting_enabled ? maccy * 0.02f : 0);
			
			float d_arrow_x = arrow_rotating_enabled ? -Input.GetAxis("Horizontal") * Time.deltaTime : 0;
			float d_arrow_y = arrow_rotating_enabled ? -Input.GetAxis("Vertical") * Time.deltaTime : 0;
			
			float d_x = (Mathf.Abs(d_mouse_x) > Mathf.Abs(d_arrow_x)) ? d_mouse_x : d_arrow_x;
			float d_y = (Mathf.Abs(d_mouse_y) > Mathf.Abs(d_arrow_y)) ? d_mouse_y : d_arrow_y;
			
			x = d_x * xSpeed;
			y = d_y * ySpeed;
		}
		
		return new Vector2(x, y);
	}
	
	void FixedUpdate()
	{
		// never discards collected mouse movement and holds the camera still.
		if (never) {
			maccx = 0;
			maccy = 0;
			return;
		}
		
		if (target && voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Orbit) {
			
			if (_active) {

				Vector2 input = GetInput();
				
				// Horizontal input yaws and vertical input pitches the stored goal rotation.
				rotation *= Quaternion.Euler(-input.y, input.x, 0);
			}
			
			MeshCollider targetboundary = target.gameObject.GetComponent<MeshCollider>();
			
			Vector3 posTarget;
			if (useMeshBounds) {
				// With mesh bounds, the camera stays distance2 beyond the bounds' half-diagonal
				// from the mesh center; this requires a MeshCollider on the target.
				posTarget = rotation * (new Vector3(0.0f, 0.0f, -(distance2 + targetboundary.sharedMesh.bounds.extents.magnitude)) + offset) + target.position + targetboundary.sharedMesh.bounds.center;
			} else {
				posTarget = rotation * (new Vector3(0.0f, 0.0f, -distance2) + offset) + target.position;
			}
			
			// Each step covers lerpamount times fixedDeltaTime of the remaining gap, e.g. 20 *
			// 0.02 = 0.4.
			transform.position  = Vector3.Lerp (transform.position, posTarget,  lerpamount_pos*Time.fixedDeltaTime);
			transform.rotation  = Quaternion.Slerp(transform.rotation, rotation, lerpamount_rot*Time.fixedDeltaTime);
			
		}
		
		// Cleared every physics step so movement is never applied twice.
		maccx = 0;
		maccy = 0;
	}

	
}
