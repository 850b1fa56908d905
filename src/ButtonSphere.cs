/*
 * A clickable button that eases its material colour toward a target colour every physics step, or
 * toward transparent while disabled. Hovering and pressing set the colour at once, and a press
 * sends OnButtonClick with the object's name to target.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ButtonSphere : MonoBehaviour {

	public GameObject target;
	public Color defaultColor = Color.gray;
	public Color hoverColor = Color.white;
	public Color downColor = Color.green;
	Color targetcolor;
	public Texture buttonImage;
	public static float ColorChangeSpeed = 10.0f;
	public bool disabled = false;
	
	/// <summary>
	/// Set by a press and cleared on mouse exit, so hovering cannot overwrite the down colour until
	/// the pointer leaves.
	/// </summary>
	bool pushed = false;
	
	public static bool OverGUIElement = false;
	
	void Start()
	{
		targetcolor = defaultColor;
		if(buttonImage) {
			renderer.material.mainTexture = buttonImage;
		}
	}
	
	void FixedUpdate()
	{
		if(disabled) {
			renderer.material.color = Color.Lerp(renderer.material.color, Color.clear, ColorChangeSpeed * Time.fixedDeltaTime);
		} else {
			renderer.material.color = Color.Lerp(renderer.material.color, targetcolor, ColorChangeSpeed * Time.fixedDeltaTime);
		}
	}
	
	
	void OnMouseOver()
	{
		if(disabled) {
			return;
		}
		if(!pushed){
			renderer.material.color = hoverColor;
			targetcolor = hoverColor;
		}
	}
	
	public void TriggerPush()
	{
		OnMouseDown();
	}
	
	
	void OnMouseDown()
	{
		if(disabled) {
			return;
		}
		
		renderer.material.color = downColor;
		pushed = true;
		// TriggerPush also reaches here, so a press from code sends the same message as a click.
		target.SendMessage("OnButtonClick", transform.name);
	}
	
	void OnMouseEnter()
	{
	}
	
	void OnMouseExit()
	{
		pushed = false;
		targetcolor = defaultColor;
	}
	
}
