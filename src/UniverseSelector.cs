/*
 * Drives orb selection in the world-select scene. Each Update casts a ray straight ahead from the
 * main camera, highlights the orb it hits and, on the Action button, zooms into it; FixedUpdate
 * eases the camera toward the selected orb and runs the zoom-out animation. Zoom-in tweens the
 * camera toward the orb, fades two camera children, marks the level played and loads the
 * level-select scene when the look tween finishes. The static zoomtarget name survives the scene
 * change so UniverseCreator can zoom back out from it.
 */
using UnityEngine;

public class UniverseSelector : MonoBehaviour
{
	private const float zoomoutcount = 3;
	
    private Transform curselected;
    public TextMesh titletext;

    /// <summary>
    /// Seconds elapsed in the zoom-out animation; it drives the interpolation factor below.
    /// </summary>
    private float zoomouttimer = 0;

    public float snapamount = 1.0f;

    public static string zoomtarget = string.Empty;

    void Start()
    {
        OrbManager.ZoomingIn = false;
    }

    void Update()
    {
        if (OrbManager.ZoomingIn)
            return;
        Ray ray = new Ray(UnityEngine.Camera.main.transform.position, Camera.main.transform.forward);

        RaycastHit hit;
        // The ray length equals the camera's distance from the world origin, so hits farther along
        // the view are ignored.
        if (Physics.Raycast(ray, out hit, UnityEngine.Camera.main.transform.position.magnitude, 32768 ))
        {
            SetSelection(hit.transform);

            if (Input.GetButtonDown("Action"))
            {
                ZoomTo(hit.transform);
            }
        }
        else
        {
            SetSelection(null);
        }
    }

    void FixedUpdate()
    {
        Snap();
		ZoomOutUpdate ();
    }

	public void zoomoutcomplete()
	{
		OrbManager.ZoomingOut = false;
		GameObject orb = UnityEngine.GameObject.Find(OrbManager.ZoomingOutName);
		orb.GetComponent<LevelOrb>().highlighted = false;
	}
	
	void ZoomOutUpdate ()
	{
		// Runs only while a named zoom-out is active; it first refreshes the orbit script's pose
		// fields, which do not move the transform during zoom-out.
		if (OrbManager.ZoomingOut && OrbManager.ZoomingOutName != string.Empty)
		{
			zoomouttimer += Time.deltaTime;
            Camera cameraComponent = Camera.mainCamera;
            if (cameraComponent != null)
            {
                MouseOrbitVanilla moc = cameraComponent.GetComponent<MouseOrbitVanilla>();

                if (moc != null)
                    moc.CalcCoords();
            }


			GameObject orb = UnityEngine.GameObject.Find(OrbManager.ZoomingOutName);

			if (orb != null)
			{
				// match the transform in level editor
				orb.transform.rotation = Quaternion.LookRotation(-orb.transform.position, cameraComponent.transform.up) * Quaternion.Inverse(OrbManager.ZoomingFromRot);
				GameObject obj = orb.transform.FindChild("GlobeContents").gameObject;
                PosRotDatabase.CameraStruct cs = PosRotDatabase.Get(OrbManager.ZoomingOutName);
                
                // The saved camera position is mapped into the preview mesh's scaled space with
                // the same shift-then-scale that MiniRenderer.GenerateMesh uses, then into world
                // space through GlobeContents.
                Vector3 gamecamerapos = (OrbManager.ZoomingFromPos - cs.centroidoffset) * cs.radiusmultiplier;
                // calculate new position and new rotation

                Vector3 worldgameCameraFromPos = obj.transform.TransformPoint(gamecamerapos);
                // Points one unit ahead of and one unit above the camera are transformed too, so
                // the world-space forward and up vectors, and thus the starting rotation, include
                // the globe's rotation and scale.
                Vector3 worldgameCameraToPos = obj.transform.TransformPoint(gamecamerapos + OrbManager.ZoomingFromRot * Vector3.forward);
                Vector3 worldgameCameraToUp = obj.transform.TransformPoint(gamecamerapos + OrbManager.ZoomingFromRot * Vector3.up );

				Vector3 newtransfrompos = worldgameCameraFromPos;
				Quaternion newtransfromrot = Quaternion.LookRotation(worldgameCameraToPos - worldgameCameraFromPos, worldgameCameraToUp - worldgameCameraFromPos);

                // calc destination
                MouseOrbitVanilla moc = cameraComponent.GetComponent<MouseOrbitVanilla>();
                // The end pose is the orbit camera at its current distance along the direction of
                // the start point, looking at the origin.
                moc.position = newtransfrompos.normalized * moc.distance;
                moc.rotation = Quaternion.LookRotation(-moc.position);

                // this is unrealistic? but it looks better
				cameraComponent.transform.position = Vector3.Lerp(newtransfrompos, moc.position, (zoomouttimer-1)/2);
				cameraComponent.transform.rotation = Quaternion.Lerp(newtransfromrot, moc.rotation, (zoomouttimer-1)/2);
				
				
				if (zoomouttimer >= zoomoutcount)
				{
                    OrbManager.ZoomingOut = false;
				}
			}
		}
	}

    public void ZoomToEnding()
    {
        ZoomTo(GameObject.Find("Ending").transform);
    }

    private void ZoomTo (Transform selection)
    {
        // The Ending orb skips the tween and loads the ending scene at once.
        if (selection.name == "Ending")
        {
            zoomtarget = selection.name;
            ZoomDone();
            return;
        }
        zoomtarget = selection.name;
        Camera c = UnityEngine.Camera.mainCamera;
        
        // ZoomDone runs when the one-second look tween completes; the move tween stops 0.7 units
        // short of the orb along the approach direction.
        iTween.LookTo(c.gameObject, iTween.Hash("looktarget", selection.position, "time", 1, "oncompletetarget", this.gameObject, "oncomplete", "ZoomDone"));
		Vector3 dir = (selection.position - c.transform.position).normalized;
        iTween.MoveTo(c.gameObject, selection.transform.position - 0.7f * dir, 1);
        
        // Running tweens on the first two camera children are stopped before fading them out, so
        // only the fade to zero acts on them.
        iTween.Stop(c.transform.GetChild(0).gameObject);
        iTween.Stop(c.transform.GetChild(1).gameObject);

        iTween.FadeTo(c.transform.GetChild(0).gameObject, 0, 0.6f);
        iTween.FadeTo(c.transform.GetChild(1).gameObject, 0, 0.6f);
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

        // ZoomingIn makes Update and Snap ignore input and makes the orbit script skip its
        // LateUpdate until the scene changes.
        OrbManager.ZoomingIn = true;
        OrbManager.ZoomingOut = false;

        OrbManager.SetPlayed(zoomtarget);
    }

    public void ZoomDone()
    {
        FadeAndLoadLevel.Capture();
        if (zoomtarget != "Ending")
        {
            Application.LoadLevelAsync("Universe_LevelSelect");
        }
        else
        {
            Application.LoadLevelAsync(LevelAccessManager.endinglevel);
        }
    }

    void Snap()
    {
        if (curselected == null || OrbManager.ZoomingIn || OrbManager.ZoomingOut)
            return;
        Camera cmc = Camera.mainCamera;
        Vector3 cameraforward = cmc.transform.forward;
        Vector3 diffvect = curselected.position - cmc.transform.position;
		Vector3 compvect = diffvect - Vector3.Project(diffvect, cameraforward);
		float comp = compvect.magnitude;
		
		// fix grows as the orb's sideways offset from the view axis shrinks: an offset of 0.3
		// gives 0.7, and offsets of 0.9 or more give the floor of 0.1, so orbs near the centre
		// snap faster.
		float fix = Mathf.Clamp(1 - comp, 0.1f, 1);

        MouseOrbitVanilla moc = cmc.GetComponent<MouseOrbitVanilla>();
        Vector3 desired = curselected.position.normalized * moc.distance;
        // Slerps toward the point at orbit distance in the orb's direction, then faces the origin;
        // the fraction per step is snapamount times the fixed step times fix.
        moc.position = UnityEngine.Vector3.Slerp(moc.position, desired, snapamount * Time.fixedDeltaTime * fix);
        cmc.transform.position = moc.position;
        cmc.transform.rotation = Quaternion.LookRotation(-moc.position, cmc.transform.up);
    }

    void SetSelection(Transform selection)
    {
        // For the same selection it returns early, so the blip sound and tweens do not restart
        // every frame.
        if (curselected == selection)
        {
            return;
        }
        if (curselected != null)
        {
            RevertSelection(curselected);
        }
        curselected = selection;

        if (curselected != null)
        {
            OnSelected(curselected);
        }
        else
        {
            titletext.text = string.Empty;
        }
    }

    void RevertSelection(Transform toDeselect)
    {
        iTween.Stop(toDeselect.gameObject);
        // A deselected orb returns to unit scale and its outline shrinks to nothing; OnSelected
        // enlarges them to 1.2 and 1.5.
        iTween.ScaleTo(toDeselect.gameObject, 1 * Vector3.one, 0.5f);

        GameObject outline = toDeselect.transform.FindChild("OutlineSphere").gameObject;
        iTween.Stop(outline);
        iTween.ScaleTo(outline, Vector3.one * 0f, 0.5f);
    }

    void OnSelected(Transform toSelect)
    {
        SoundEffectManager.Play(SoundEffectManager.Sample.overblip);

        iTween.Stop(toSelect.gameObject);

        iTween.ScaleTo(toSelect.gameObject, 1.2f * Vector3.one, 0.5f);
        titletext.text = toSelect.name;

        GameObject outline = toSelect.transform.FindChild("OutlineSphere").gameObject;
        iTween.Stop(outline);
        iTween.ScaleTo(outline, Vector3.one * 1.5f, 0.5f);
    }
}
