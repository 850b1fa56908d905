using UnityEngine;

// the in-game editor's play switch: the level plays after the Play button is pushed, until StopPlay
public class InGameEditor : MonoBehaviour
{
	public bool isplaying = false;

	void OnButtonClick(string name)
	{
		SoundEffectManager.Play(SoundEffectManager.Sample.editorbuttonpress);
		isplaying = true;
		Camera.mainCamera.GetComponent<MouseOrbit>().deactivate(true);
	}

	public void StopPlay()
	{
		isplaying = false;
		GetComponent<LevelLoader>().Load(PlayerPrefs.GetString("targetlevel_token", string.Empty));
		Camera.mainCamera.GetComponent<MouseOrbit>().activate();
	}
}
