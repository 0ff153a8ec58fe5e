using System;
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;
using AchievementsSystem;
using MessageBrockerSystem;
using MonsterBallModel;
using NetworkedCombatEngine;

public enum PlayerMode { SinglePlayer, Hotseat, Network, Tutorial }

//Starts a game of the active level for the mode, performs the players' actions and hands their events to the view
public class GameController : MonoBehaviour
{
	public static PlayerMode Mode;
	public static Player RealPlayer;
	public static Player AIPlayer;
	public static GameAI AI;
	
	//seconds a turn may last
	public static float TurnLimitTime = 30;
	
	//true when the game was resumed from a save
	public static bool gameLoaded;
	
	public ArrayList GameAchievements = new ArrayList();
	
	private Hashtable achievementCounts = new Hashtable();
	private string level;
	private bool replay;
	
	private static string SavePath
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, "save.xml");
		}
	}
	
	public static bool HasSave()
	{
		return File.Exists(SavePath);
	}
	
	//builds the model of the active level, or of the save with its actions resolved again, and shows it
	public void StartGame()
	{
		BallsGameView view = BallsGameView.Instance;
		ArrayList actions = replay ? Combat.ActionResolver.History : new ArrayList();
		view.ClearView();
		gameLoaded = HasSave();
		if (!gameLoaded)
		{
			level = LevelManager.Instance.GetLevelByName(LevelManager.Instance.CurrentDescription.Name);
		}
		else
		{
			XmlDocument save = new XmlDocument();
			save.Load(SavePath);
			Mode = (PlayerMode)Enum.Parse(typeof(PlayerMode), save.DocumentElement.GetAttribute("mode"));
			LevelManager.Instance.ActiveIndex = LevelManager.Instance.GetLevelId(save.DocumentElement.GetAttribute("level"));
			level = save.DocumentElement.FirstChild.OuterXml;
			foreach (XmlNode action in save.DocumentElement.SelectNodes("*[position() > 1]"))
			{
				actions.Add(BaseAction.FromXml(action.OuterXml));
			}
		}
		bool single = Mode == PlayerMode.SinglePlayer;
		Combat.Init(level, Mode == PlayerMode.Network ? CombatTypes.Multiplayer : CombatTypes.SinglePlayer, single ? "Player" : "Green", single ? "Computer" : "Red");
		RealPlayer = Combat.PlayerManager.Players[0];
		AIPlayer = Combat.PlayerManager.Players[1];
		AI = new GameAI(AIPlayer);
		if (Mode == PlayerMode.Network)
		{
			Combat.PlayerManager.Me = Combat.PlayerManager.Players[MessageBroker.Instance.PlayerId - 1];
		}
		Combat.ReplayMode = replay;
		Combat.ActionResolver.ReplayActions = actions;
		if (!replay)
		{
			GameAchievements.Clear();
			achievementCounts.Clear();
			foreach (BaseAction action in actions)
			{
				Combat.ActionResolver.Resolve(action);
			}
		}
		replay = false;
		view.InitView(this);
	}
	
	void Update()
	{
		BallsGameView.Instance.UpdateEvent();
		if (Mode == PlayerMode.Network && BallsGameView.Instance.Started)
		{
			ReceiveMessages();
		}
	}
	
	//a bazooka shot, an attack or a move, by the unit's mode and the tile
	public void UnitAction(MonsterBallUnit unit, TileModel tile)
	{
		if (!Combat.TurnController.UnitCanGo(unit))
		{
			BallsGameView.Instance.UnitActionRefused();
			return;
		}
		BaseAction action = unit.Mode == MonsterBallUnitMode.Bazooka ? new BazookaAction() : tile.IsEmpty() ? (BaseAction)new MoveAction() : new AttackAction();
		action.UnitId = unit.Id;
		action.TileId = tile.Id;
		Perform(action);
	}
	
	public void NextPlayer()
	{
		Perform(new NextTurnAction());
	}
	
	//resolves a local action; in a network game the opponent gets it too
	void Perform(BaseAction action)
	{
		action.PlayerId = Combat.TurnController.GetCurrentPlayer().Id;
		ArrayList events = Combat.ActionResolver.Resolve(action);
		if (Mode == PlayerMode.Network)
		{
			Combat.PlayerManager.RemoteReady = false;
			MessageBroker.Instance.ForceSendMessage("GameActionMessages", new Message(action.Player, 1, action.GetXml(false)));
		}
		ProcessActionResult(action, events);
	}
	
	//earns the achievements of the action, drops the save once the game is over, and lets the view play the events
	void ProcessActionResult(BaseAction action, ArrayList events)
	{
		Earn(action, events);
		if (Combat.State != CombatState.Game)
		{
			DeleteSave();
		}
		BallsGameView.Instance.ProcessActionResult(action, events);
	}
	
	//the opponent's actions, its ready state, and its leaving
	void ReceiveMessages()
	{
		Message message;
		while ((message = MessageBroker.Instance.Receive()) != null)
		{
			if (message.Code == 1)
			{
				BaseAction action = BaseAction.FromXml((string)message.Data);
				Combat.PlayerManager.RemoteReady = false;
				ProcessActionResult(action, Combat.ActionResolver.Resolve(action));
			}
			else if (message.Code == 2)
			{
				Combat.PlayerManager.RemoteReady = true;
			}
			else if (message.Code == MessageBroker.Left && Combat.State == CombatState.Game)
			{
				GameOverScreen.Interrupted = true;
				BallsGameView.Instance.ClearView();
				MessageBroker.Instance.Disconnect();
				GUIController.Instance.GoToScreen(GUIScreens.GameOverMenu);
			}
		}
	}
	
	//the local side earns achievements from its attack wins, merges, bazooka hits and wins; each level once
	void Earn(BaseAction action, ArrayList events)
	{
		if ((Combat.CombatType == CombatTypes.Multiplayer || Mode == PlayerMode.SinglePlayer) && action.Player != BallsGameView.MyPlayer)
		{
			return;
		}
		foreach (object e in events)
		{
			AttackEvent attack = e as AttackEvent;
			if (attack != null && attack.Result == AttackResult.Success || e is BazookaEvent)
			{
				Earn(e is BazookaEvent ? "Sniper" : "Warrior");
			}
			if (attack != null && attack.Result == AttackResult.Merge)
			{
				Earn("Merger");
			}
		}
		if (Combat.State == CombatState.Finished && Combat.PlayerManager.GetWinner() == action.Player)
		{
			Earn("Winner");
		}
	}
	
	void Earn(string name)
	{
		int level = (achievementCounts[name] == null ? 0 : (int)achievementCounts[name]) + 1;
		achievementCounts[name] = level;
		if (level <= 3)
		{
			Achievement achievement = new Achievement(name, level);
			GameAchievements.Add(achievement);
			AchievementPopupManager.Instance.Queue(achievement);
		}
	}
	
	//writes the level and the actions so far; nothing in a replay or a network game
	public void SaveGame()
	{
		if (Combat.ReplayMode || Mode == PlayerMode.Network)
		{
			return;
		}
		string xml = "<save mode=\"" + Mode + "\" level=\"" + LevelManager.Instance.CurrentDescription.Name + "\">" + level;
		foreach (BaseAction action in Combat.ActionResolver.History)
		{
			xml += action.GetXml(false);
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SavePath, xml + "</save>");
	}
	
	void DeleteSave()
	{
		if (HasSave())
		{
			File.Delete(SavePath);
		}
	}
	
	//stands for an incoming call: the game is saved and the application quits
	public static void PhoneCall()
	{
		(GameObject.Find("Game").GetComponent(typeof(GameController)) as GameController).SaveGame();
		Application.Quit();
	}
	
	//leaves the game for the main menu
	public void EndGame()
	{
		BallsGameView.Instance.ClearView();
		DeleteSave();
		Time.timeScale = 1;
		MessageBroker.Instance.Disconnect();
		GUIController.Instance.GoToScreen(GUIScreens.MainMenu);
	}
	
	void Replay()
	{
		replay = true;
		GUIController.Instance.GoToScreen(GUIScreens.GameMenu);
	}
	
	void PlayNext()
	{
		LevelManager.Instance.ActiveIndex = (LevelManager.Instance.ActiveIndex + 1) % LevelManager.Instance.Count;
		GUIController.Instance.GoToScreen(GUIScreens.GameMenu);
	}
}
