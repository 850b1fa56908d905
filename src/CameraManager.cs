// the camera's shared state
public class CameraManager
{
	public static float transitiontime;
}
