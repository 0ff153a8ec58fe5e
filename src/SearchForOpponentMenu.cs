/*
 * The screen hooks connect on entry and disconnect on leaving. Update reads at most one message
 * per frame, and only while this screen is shown and playing.
 */
using UnityEngine;
using MessageBrockerSystem;

//Connects to the game server and waits for an opponent; the first to arrive plays green, on the level it chose
public class SearchForOpponentMenu : MonoBehaviour
{
	public TextMesh statusText;
	
	void BeforeLoad(GUIScreens from)
	{
		statusText.text = "Searching for an opponent...";
		MessageBroker.Instance.Connect();
	}
	
	void BeforeUnload(GUIScreens to)
	{
		// The connection is kept when going on to the game, which uses it.
		if (to != GUIScreens.GameMenu)
		{
			MessageBroker.Instance.Disconnect();
		}
	}
	
	void Update()
	{
		if (GUIController.Instance.CurrentScreen != GUIScreens.SearchForOpponentMenu || GUIController.Instance.State != GUIState.Play)
		{
			return;
		}
		Message message = MessageBroker.Instance.Receive();
		if (message != null && message.Code == MessageBroker.Paired)
		{
			// A paired message carries this side's player number as text. Player 1 sends its
			// chosen level name under code 0 and opens the game.
			MessageBroker.Instance.PlayerId = int.Parse((string)message.Data);
			if (MessageBroker.Instance.PlayerId == 1)
			{
				MessageBroker.Instance.ForceSendMessage("GameActionMessages", new Message(null, 0, LevelManager.Instance.CurrentDescription.Name));
				GUIController.Instance.GoToScreen(GUIScreens.GameMenu);
			}
		}
		else if (message != null && message.Code == 0)
		{
			// A code-0 message holds the first player's level name, so the second player opens the
			// same level.
			LevelManager.Instance.ActiveIndex = LevelManager.Instance.GetLevelId((string)message.Data);
			GUIController.Instance.GoToScreen(GUIScreens.GameMenu);
		}
	}
}
