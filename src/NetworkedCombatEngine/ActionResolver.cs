using System.Collections;

namespace NetworkedCombatEngine
{
	//Resolves actions on the model into their events, and keeps the actions resolved so far
	public class ActionResolver
	{
		public ArrayList History = new ArrayList();
		
		//the actions of a finished game, performed again in a replay
		public ArrayList ReplayActions = new ArrayList();
		private int replayIndex;
		
		public ArrayList Resolve(BaseAction action)
		{
			History.Add(action);
			return action.Perform();
		}
		
		//resolves the next action of the replay and hands its events to the view
		public void PerformReplayAction()
		{
			BaseAction action = (BaseAction)ReplayActions[replayIndex++];
			BallsGameView.Instance.ProcessActionResult(action, Resolve(action));
		}
		
		//the player of the action that the replay performs next
		public Player GetReplayPlayer()
		{
			return replayIndex < ReplayActions.Count ? ((BaseAction)ReplayActions[replayIndex]).Player : Combat.TurnController.GetCurrentPlayer();
		}
	}
}
