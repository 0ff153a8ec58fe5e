using System.Linq;

namespace NetworkedCombatEngine
{
	//The two players, the winner, and whether the game is ready for the next action
	public class PlayerManager
	{
		public Player[] Players;
		public Player Winner;
		
		private bool ready;
		
		public PlayerManager(Player green, Player red)
		{
			Players = new[] { green, red };
		}
		
		public Player GetPlayerByTag(string tag)
		{
			return Players.First(p => p.Tag == tag);
		}
		
		public Player GetWinner()
		{
			return Winner;
		}
		
		public bool ReadyState
		{
			get
			{
				return ready;
			}
		}
		
		public void SetReadyStateOn()
		{
			ready = true;
		}
		
		public void SetReadyStateOff()
		{
			ready = false;
		}
	}
}
