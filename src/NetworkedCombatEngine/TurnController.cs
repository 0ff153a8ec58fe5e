using MonsterBallModel;

namespace NetworkedCombatEngine
{
	//Whose turn it is, and who may act
	public class TurnController
	{
		public Player Current;
		
		public TurnController(Player first)
		{
			Current = first;
		}
		
		public Player GetCurrentPlayer()
		{
			return Current;
		}
		
		//in a replay the recorded actions go, whoever's turn it is
		public bool PlayerCanGo(Player player)
		{
			return Combat.ReplayMode || player != null && player == Current;
		}
		
		//a unit of the player on turn, alive, neither white nor in a fortress, that has not acted this turn
		public bool UnitCanGo(MonsterBallUnit unit)
		{
			return unit.Owner == Current && !unit.Dead && unit.Mode != MonsterBallUnitMode.Fortress && !unit.Acted;
		}
	}
}
