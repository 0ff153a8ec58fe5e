/*
 * Holds the one current game in static fields. Init must run before any other member is used,
 * because it creates the model, both players, the turn controller and the resolver together.
 * Calling it again replaces all of these for a new game.
 */
using MonsterBallModel;

namespace NetworkedCombatEngine
{
	public enum CombatTypes { SinglePlayer, Multiplayer }
	
	public enum CombatState { Game, Draw, Finished }
	
	public interface IAction
	{
	}
	
	public interface IResultEvent
	{
	}
	
	//The game being played: its model, players, turns and resolved actions
	public static class Combat
	{
		public static MBModel Model;
		public static CombatTypes CombatType;
		public static PlayerManager PlayerManager;
		public static TurnController TurnController;
		public static ActionResolver ActionResolver;
		public static CombatState State;
		public static bool ReplayMode;
		
		//starts a game of the level; green plays first
		public static void Init(string levelXml, CombatTypes type, string greenName, string redName)
		{
			// Green gets Id 1 and red Id 2. BaseAction.Player relies on this, since it indexes
			// Players at PlayerId - 1.
			Player green = new Player(1, "green", greenName);
			Player red = new Player(2, "red", redName);
			Model = new MBModel(levelXml, green, red);
			CombatType = type;
			PlayerManager = new PlayerManager(green, red);
			TurnController = new TurnController(green);
			ActionResolver = new ActionResolver();
			State = CombatState.Game;
		}
		
		public static Player GetReplayPlayer()
		{
			return ActionResolver.GetReplayPlayer();
		}
	}
}
