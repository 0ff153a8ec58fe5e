using System.Linq;
using MessageBrockerSystem;

namespace NetworkedCombatEngine
{
	//The two players, the winner, and whether both sides are ready for the next action
	public class PlayerManager
	{
		public Player[] Players;
		public Player Winner;
		
		//in a network game: this side's player, and whether the opponent has finished processing
		public Player Me;
		public bool RemoteReady;
		
		private bool ready;
		
		public PlayerManager(Player green, Player red)
		{
			Players = new[] { green, red };
		}
		
		public Player GetPlayerByTag(string tag)
		{
			return Players.First(p => p.Tag == tag);
		}
		
		public Player GetMyPlayer()
		{
			return Me;
		}
		
		public Player GetWinner()
		{
			return Winner;
		}
		
		public bool ReadyState
		{
			get
			{
				return ready && (Combat.CombatType != CombatTypes.Multiplayer || RemoteReady);
			}
		}
		
		//in a network game the opponent is told
		public void SetReadyStateOn()
		{
			ready = true;
			if (Combat.CombatType == CombatTypes.Multiplayer)
			{
				MessageBroker.Instance.ForceSendMessage("GameActionMessages", new Message(Me, 2, null));
			}
		}
		
		public void SetReadyStateOff()
		{
			ready = false;
		}
	}
}
