using UnityEngine;

//Asks to delete the level of its icon
public class DeleteButton : MonoBehaviour
{
	public string levelName;
	
	void OnClick()
	{
		MapSelectScreen.Instance.DeleteButtonClicked(levelName);
	}
}
