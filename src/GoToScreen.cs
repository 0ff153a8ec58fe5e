using UnityEngine;

//Leads to a screen when its button is clicked
public class GoToScreen : MonoBehaviour
{
	public GUIScreens screen;
	
	void OnClick()
	{
		GUIController.Instance.GoToScreen(screen);
	}
}
