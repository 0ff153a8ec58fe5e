using System.Collections;
using UnityEngine;
using NetworkedCombatEngine;

//The screen of a game: player names, the waiting sign, the next-turn and end-game buttons
public class GameMenu : MonoBehaviour
{
	private static GameMenu instance;
	
	public GUIButton endGameButton;
	public TextMesh greenName;
	public TextMesh redName;
	public GameObject waiting;
	public GameObject yourTurn;
	
	public static GameMenu Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	//starts the game, unless coming back from the exit question
	void BeforeLoad(GUIScreens from)
	{
		if (from != GUIScreens.ExitMenu)
		{
			(GameObject.Find("Game").GetComponent(typeof(GameController)) as GameController).StartGame();
			endGameButton.buttonEnabled = true;
		}
	}
	
	void NextTurn()
	{
		BallsGameView.Instance.NextTurn(false);
	}
	
	void SetPlayerNames()
	{
		greenName.text = Combat.PlayerManager.GetPlayerByTag("green").Name;
		redName.text = Combat.PlayerManager.GetPlayerByTag("red").Name;
	}
	
	void SetWaiting(bool on)
	{
		waiting.SetActiveRecursively(on);
	}
	
	public void YourTurnMessage()
	{
		StopAllCoroutines();
		StartCoroutine(ShowYourTurn());
	}
	
	IEnumerator ShowYourTurn()
	{
		yourTurn.SetActiveRecursively(true);
		yield return new WaitForSeconds(1.5f);
		yourTurn.SetActiveRecursively(false);
	}
}
