/*
 * Covers a scene change with a snapshot of the last frame that then fades out. Capture stores the
 * screen in the static tex2D, which survives the scene load, and the next scene's instance
 * restarts the clock in Start and fades the snapshot over fadetime before deactivating itself.
 */
using UnityEngine;

public class FadeAndLoadLevel : MonoBehaviour {
	private static GameObject instance = null;

	public Texture2D defaultTex;
	public static Texture2D tex2D;
	[HideInInspector]
	public float StartTime;
	public float fadetime = 1.0f;

	public static bool skip = false;

    void Awake()
    {
        instance = gameObject;
    }

	void Start () {
		if(skip) {
            gameObject.active = false;
			skip = false;
			return;
		}

		if(tex2D==null) {
			tex2D = defaultTex;
		}
        
		StartTime = Time.time;
	}
	
	void Update () {
		if(Time.time-StartTime >= fadetime) {
            gameObject.active = false;
		}
	}

	public static void Capture() {
		if(!tex2D || tex2D.format==TextureFormat.DXT1 || tex2D.width!=Screen.width || tex2D.height!=Screen.height) {
			tex2D = new Texture2D(Screen.width,Screen.height,TextureFormat.RGB24,false);
		}
		tex2D.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0,false);
		tex2D.Apply();

        instance.active = true;
		// Setting StartTime 100 s ahead makes the elapsed time negative. OnGUI therefore draws the
		// snapshot fully opaque, and Update never hides it until a new Start resets the clock.
		instance.GetComponent<FadeAndLoadLevel>().StartTime = Time.time + 100;
	}

	void OnGUI() {
		GUI.color = Color.white;
		GUI.color = Color.Lerp(Color.white, new Color(1,1,1,0), (Time.time-StartTime)/fadetime);
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), tex2D);
	}
}
