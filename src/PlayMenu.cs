using System;
using UnityEngine;

//Chooses the kind of game: the tutorial starts its level, the other modes lead to the map list
public class PlayMenu : MonoBehaviour
{
	public string tutorialLevel = "Tutorial";
	
	void SelectMode(string mode)
	{
		GameController.Mode = (PlayerMode)Enum.Parse(typeof(PlayerMode), mode);
		if (GameController.Mode == PlayerMode.Tutorial)
		{
			LevelManager.Instance.ActiveIndex = LevelManager.Instance.GetLevelId(tutorialLevel);
			GUIController.Instance.GoToScreen(GUIScreens.GameMenu);
		}
		else
		{
			GUIController.Instance.GoToScreen(GUIScreens.MapSelectMenu);
		}
	}
}
