/*
 * Orbits the camera around a target. Each LateUpdate, unless a zoom is running, the scroll wheel
 * changes a clamped distance and mouse or keyboard input tilts the current rotation, and the
 * result is written to the transform. The public position and rotation fields hold the last
 * computed pose, so other scripts can read or overwrite them. DesiredPos computes that pose
 * without moving the transform.
 */
using UnityEngine;

class MouseOrbitVanilla : MonoBehaviour {
    
    public Transform target;
  
	[HideInInspector]
    public Quaternion rotation;
    [HideInInspector]
    public Vector3 position;
    
	public float distance = 10.0f;
    public float distanceMin = 5f;
    public float distanceMax = 100f;
    public float wheelsensitivity = 10.0f;
    
    public float xSpeed = 250.0f;
    public float ySpeed = 120.0f;
    
    

    void Awake()
    { 
        position = transform.position;
        rotation = transform.rotation;
    }

    void Start()
    {
        if (rigidbody)
            rigidbody.freezeRotation = true;
    }

    Vector2 GetInput ()
    {

        float moveortumble_x = 0.0f;
        float moveortumble_y = 0.0f;
        if (!OrbManager.ZoomingOut)
        {
            if (target)
            {
				
                // Mouse drag counts only in the in-game editor while the left or right button is
                // held; keyboard axes are scaled by frame time instead.
                bool mousedown = Voxel.IsInGameEditor () && (Input.GetMouseButton(0) || Input.GetMouseButton(1) ) ;
                float mouse_x = mousedown ? Input.GetAxis("Mouse X") * 0.02f : 0;
                float mouse_y = mousedown ? Input.GetAxis("Mouse Y") * 0.02f : 0;
                float keyboard_x = -Input.GetAxis("Horizontal") * Time.deltaTime * 0.5f;
                float keyboard_y = -Input.GetAxis("Vertical") * Time.deltaTime * 0.5f;

                // Per axis, the source with the larger magnitude wins rather than the two being
                // summed, e.g. mouse 0.01 against keyboard -0.02 gives -0.02.
                float x = Mathf.Abs (mouse_x) > Mathf.Abs (keyboard_x) ? mouse_x : keyboard_x;
                float y = Mathf.Abs(mouse_y) > Mathf.Abs(keyboard_y) ? mouse_y : keyboard_y;

                moveortumble_x = x * xSpeed;
                moveortumble_y = y * ySpeed;

            }
        }
        
        return new Vector2(moveortumble_x, moveortumble_y);
    }

    public Vector3 DesiredPos()
    {
        distance -= Input.GetAxis ("Mouse ScrollWheel") * Time.deltaTime * wheelsensitivity;
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);

        Vector2 input = GetInput ();

        // Input rotates relative to the current orientation, so each frame adds an increment; the
        // camera then sits distance units behind the target along the new rotation.
        rotation = transform.rotation * Quaternion.Euler (-input.y, input.x, 0);
        position = rotation * new Vector3 (0.0f, 0.0f, -distance) + target.position;

        return position;
    }

    public void CalcCoords()
    {
		distance -= Input.GetAxis ("Mouse ScrollWheel") * Time.deltaTime * wheelsensitivity;
		distance = Mathf.Clamp(distance, distanceMin, distanceMax);

        Vector2 input = GetInput ();

		rotation = transform.rotation * Quaternion.Euler (-input.y, input.x, 0);
		position = rotation * new Vector3 (0.0f, 0.0f, -distance) + target.position;

        // While zooming out the pose is still computed into the fields, but the transform is left
        // for the zoom code to drive.
        if (OrbManager.ZoomingOut)
            return;
		transform.rotation = rotation;
		transform.position = position;
    }

    void LateUpdate()
    {
        if (OrbManager.ZoomingIn || OrbManager.ZoomingOut)
            return;
        CalcCoords ();
    }
}
