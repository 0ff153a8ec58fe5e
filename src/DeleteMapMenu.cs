using UnityEngine;

//Asks whether to delete a user's level; its confirm button deletes it
public class DeleteMapMenu : MonoBehaviour
{
	public static string LevelName;
	
	public TextMesh nameText;
	
	void BeforeLoad(GUIScreens from)
	{
		nameText.text = LevelName;
	}
	
	void Confirm()
	{
		LevelManager.Instance.DeleteLevel(LevelName);
		GUIController.Instance.GoToScreen(GUIScreens.MapSelectMenu);
	}
}
