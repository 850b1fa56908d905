/*
 * Drives one selectable orb in the level-select view. It highlights while the camera's forward ray
 * hits it, eases the orbiting camera toward it, and on the Action button zooms into its miniature
 * and loads the target scene. MetaData.str decides locked and completed at Start. The zoom runs as
 * a chain: OnJumpDown sets OrbManager.ZoomingIn and starts tweens, FixedUpdate steers the camera
 * rotation, the move tween calls ontweencomplete, and TweenDone captures the screen and loads the
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelOrb : MonoBehaviour {
	public bool hub = false;
	[HideInInspector]public float radius = 0.5f;
	[HideInInspector]public string hubtarget = string.Empty;
	[HideInInspector]public string hubdata = string.Empty;
	[HideInInspector]public string levelname = "level0";
	[HideInInspector]public Vector3 camerapos = Vector3.zero;
	[HideInInspector]public Quaternion camerarot = Quaternion.identity;
	[HideInInspector]public bool locked = false;
	[HideInInspector]public bool completed = false;
	MetaData md;
	Transform child;
	[HideInInspector]public bool highlighted = false;

	public static bool justcompletedgame = false; // on return to main menu, resets game to default position

	public static bool justcompleted = false;
	
	float snapamount = 5.0f;
	public bool snap = true;

	static LevelOrb targetted = null;
	float zoomtime = 0;
	
	/// <summary>
	/// A hub orb is named after its target scene, plus '~' and hubdata when that is set, so
	/// hubtarget "A" with hubdata "B" gives "A~B". Start copies this into transform.name, and
	/// OnJumpDown later splits it.
	/// </summary>
	public string FullName() {
		string name;
		if(hub) {
			name = hubtarget;
			if(hubdata != string.Empty) {
				name+="~"+hubdata;
			}
		} else {
			name = levelname;
		}
		return name;
	}
	
	// Use this for initialization
	void Start () {		
		md = GetComponent<MetaData>();
		transform.name = FullName();
		targetted = null;

		// Only "incomplete" clears completed, so an orb marked "locked" is also marked completed.
		locked = md.str=="locked";
		completed = md.str!="incomplete";

		if(!completed) {
			GameObject f = transform.FindChild("CompletedSphere").gameObject;
			f.transform.localScale = Vector3.zero;
		}

		// Only unlocked level orbs load a miniature mesh and a stored camera pose, both looked up
		// by the orb's full name. Locked orbs keep the field defaults.
		if(!hub) {
			if(!locked) {
				// use premade miniature mesh
				Mesh mesh = (Mesh)Resources.Load(CacheManager.FilePath_Miniature_ResPath(transform.name), typeof(Mesh));

				GameObject gbcts = transform.FindChild("GlobeContents").gameObject;
				gbcts.GetComponent<MeshFilter>().mesh = mesh;

				PosRotDatabase.CameraStruct cstruct = PosRotDatabase.Get(transform.name);
				camerapos = cstruct.pos;
				camerarot = cstruct.rot;
			}
		} else {
			camerapos = new Vector3(0,0,-0.5f);
			camerarot = Quaternion.identity;
		}

		child = transform.FindChild("GlobeContents");
	}

	public void Highlight() {
		this.OnSightOver();
	}

	public void Unhighlight() {
		this.OnSightExit();
	}
	
	void Snap() {
		if(!highlighted || OrbManager.ZoomingIn || OrbManager.ZoomingOut) return;
		
		Transform sp = this.gameObject.transform;
		Camera cam = Camera.mainCamera;

		Vector3 normal = cam.transform.forward;
		Vector3 pvec = sp.transform.position - cam.transform.position;
		Vector3 rs = pvec - Vector3.Project(pvec, normal);

		float cdist = rs.magnitude; // distance to orb center ring
		// Tracking is strongest near the view axis: cdist 0.3 gives ratio 0.7 and, at a 0.02 s
		// fixed step, a slerp fraction of 5*0.02*0.7 = 0.07, while any cdist of 0.9 or more is
		// held at 0.1.
		float ratio = Mathf.Clamp(1-cdist,0.1f,1); // smoothly lessen tracking trigger as it gets closer to center

		MouseOrbitVanilla orbit = cam.GetComponent<MouseOrbitVanilla>();
		
		// The target point lies in the orb's direction from the origin at the orbit's current
		// distance, and the camera is then turned to look back at the origin.
		Vector3 dp = (sp.position.normalized)*orbit.distance;
		orbit.position = Vector3.Slerp(orbit.position, dp, this.snapamount*Time.fixedDeltaTime*ratio);
		cam.transform.position = orbit.position; // maybe redundant
		cam.transform.rotation = Quaternion.LookRotation(-orbit.position, cam.transform.up); // may also be redundant
	}

	void OnSightOver() {
		if(OrbManager.ZoomingIn || OrbManager.ZoomingOut || locked || WorldCreator.justcompleted) return;

		// OnSightOver runs every frame the orb is in sight, so the button is polled here. The
		// highlight tweens below start only once, because of the highlighted flag.
		if(Input.GetButtonDown("Action")) {
			OnJumpDown();
		}
		
		if(highlighted) return;
		SoundEffectManager.Play(SoundEffectManager.Sample.overblip);

		GameObject sphr = transform.FindChild("Sphere").gameObject;
		iTween.Stop(sphr);
		iTween.ScaleTo(sphr, Vector3.one*1.4f, 0.5f);

		if(completed) {
			GameObject comp =  transform.FindChild("CompletedSphere").gameObject;
			iTween.Stop(comp);
			iTween.ScaleTo(comp, Vector3.one*0f, 0.5f);
		}

		GameObject gbcts = transform.FindChild("GlobeContents").gameObject;
		iTween.Stop(gbcts);

		GameObject pt = transform.FindChild("OutlineSphere").gameObject;
		iTween.Stop(pt);
		iTween.ScaleTo(pt, Vector3.one*1.8f, 0.5f);

		highlighted = true;
	}
	
	void OnSightExit() {
		if(OrbManager.ZoomingIn || OrbManager.ZoomingOut || locked) return;

		GameObject sphr = transform.FindChild("Sphere").gameObject;
		iTween.Stop(sphr);
		iTween.ScaleTo(sphr, Vector3.one*1.163227f, 0.5f);
		
		GameObject p = transform.FindChild("OutlineSphere").gameObject;
		iTween.Stop(p);
		iTween.ScaleTo(p, Vector3.one*0f, 0.5f);

		if(completed) {
			GameObject comp =  transform.FindChild("CompletedSphere").gameObject;
			iTween.Stop(comp);
			iTween.ScaleTo(comp, Vector3.one*1.2f, 0.5f);
		}

		GameObject gbcts = transform.FindChild("GlobeContents").gameObject;
		iTween.Stop(gbcts);

		highlighted = false;
	}
	
	void OnJumpDown() {
		if(OrbManager.ZoomingIn || OrbManager.ZoomingOut || locked) return;
		
		SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

		OrbManager.ZoomingOut = false;
		OrbManager.ZoomingIn = true;

		targetted = this;

		Camera cam = Camera.mainCamera;
		Vector3 oldpos = cam.transform.position;
		Vector3 look = oldpos - child.transform.position;
		// Picks a globe rotation that, combined with camerarot, matches the current view
		// direction. It applies this rotation to find where camerapos lands in world space.
		Quaternion newrot = Quaternion.LookRotation(-look, cam.transform.up) * Quaternion.Inverse(camerarot);
		Quaternion oldrot = child.transform.rotation;
		child.transform.rotation = newrot;
		Vector3 newpos = child.transform.TransformPoint(camerapos);
		
		iTween.RotateFrom(child.gameObject, iTween.Hash("time", 2f, "rotation", oldrot.eulerAngles));
		iTween.LookTo(cam.gameObject, look, 2f);

		string[] split = transform.name.Split('~');
		// A name containing '~' sends only the token after it: "Hub~Gate" stores an empty target
		// level and the token "Gate". Otherwise the whole name becomes the target level.
		if(split.Length>1) {
			PlayerPrefs.SetString("targetlevel",string.Empty);
			PlayerPrefs.SetString("targetlevel_token",split[1]);
		} else {
			PlayerPrefs.SetString("targetlevel",split[0]);
			PlayerPrefs.SetString("targetlevel_token",string.Empty);
		}

		OrbManager.SetPlayed(transform.name);

		iTween.Stop();

		GameObject gbcts = transform.FindChild("GlobeContents").gameObject;
		iTween.ColorTo(gbcts, ColorProfileManager.colorprofile.fog, 3f);

		cam.transform.position = newpos;
		// The camera is placed at the end point and tweened from its old position over 3 s, and
		// completing that tween calls ontweencomplete on this object.
		iTween.MoveFrom(cam.gameObject, iTween.Hash("position", oldpos, "time", 3, "oncomplete", "ontweencomplete", "oncompletetarget", this.gameObject));

		// Fades out the camera's first three children, so the camera needs at least three
		// children.
		iTween.Stop(cam.transform.GetChild(0).gameObject);
		iTween.Stop(cam.transform.GetChild(1).gameObject);
		iTween.Stop(cam.transform.GetChild(2).gameObject);
		iTween.FadeTo(cam.transform.GetChild(0).gameObject, 0f, 0.6f);
		iTween.FadeTo(cam.transform.GetChild(1).gameObject, 0f, 0.6f);
		iTween.FadeTo(cam.transform.GetChild(2).gameObject, 0f, 0.6f);

		GameObject op = transform.FindChild("OutlineSphere").gameObject;
		iTween.Stop(op);
		op.transform.localScale = Vector3.one*1.8f; // prevents jarring quick transition effect
		GameObject comp =  transform.FindChild("CompletedSphere").gameObject;
		iTween.Stop(comp);
		comp.transform.localScale = Vector3.one*0f; // prevents jarring quick transition effect
	}

	public void ontweencomplete() {
		StartCoroutine(TweenDone());
	}
	
	IEnumerator TweenDone() {
		Camera cam = Camera.mainCamera;

		Vector3 targetpos = child.transform.TransformPoint(camerapos);
		cam.transform.position = targetpos; // shortpop possible otherwise on non-equal framerate setups

		// After the 0.1 s wait, Capture copies the screen into the overlay texture that
		// FadeAndLoadLevel shows while the next scene loads.
		yield return new WaitForSeconds(0.1f);
		FadeAndLoadLevel.Capture();
		iTween.Stop();
		

		// Hub orbs load their own target scene, and every other orb loads MainScene.
		if(hub) {
			Application.LoadLevelAsync(hubtarget);
		} else {
			Application.LoadLevelAsync("MainScene");
		}
		
		yield return null;
	}

	// Update is called once per frame
	void Update () {
		Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
		RaycastHit hit;
		// The ray is as long as the camera's distance from the origin, so only orbs between the
		// camera and the centre can be hit.
		bool hitsomething = Physics.Raycast(ray, out hit, Camera.main.transform.position.magnitude);

		if(hitsomething && hit.collider.gameObject==this.gameObject) {
			OnSightOver();
		} else if(sightover) {
			OnSightExit();
		}

		sightover = hitsomething && hit.collider.gameObject==this.gameObject;
	}

	bool sightover = false;
	
	void FixedUpdate() {
		if(highlighted && snap) {
			Snap();
		}

		if(OrbManager.ZoomingIn && targetted==this) {
			zoomtime+=Time.fixedDeltaTime;
			Camera cam = Camera.mainCamera;

			Vector3 tp = child.transform.TransformPoint(camerapos);

			// Always rotate towards an approximation of a camera position that will make sure the camera forward and up
			// match it's eventual target. (up = parent orb's center, forward = desired target)
			Vector3 p1 = child.transform.TransformPoint(camerapos+camerarot*Vector3.forward);
			Vector3 p2 = child.transform.TransformPoint(camerapos+camerarot*Vector3.up);
			Quaternion nrot;

			// 1.5s of turning towards the orb's outer surface and 1.5s of turning towards the camera's wanted position
			// exactly, and at this point, I can snap them into position anyway and cut the zoom short if I want.
			if(zoomtime<1.5) {
				nrot = Quaternion.LookRotation((child.transform.position-cam.transform.position), p2-tp);
			} else {
				nrot = Quaternion.LookRotation(p1-tp, p2-tp);
			}

			// Each step closes 3*fixedDeltaTime of the remaining rotation, about 6% at a 0.02 s
			// step.
			cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, nrot, 3f*Time.fixedDeltaTime); // it looks nice
		}
	}
}
