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
		
		public bool PlayerCanGo(Player player)
		{
			return player != null && player == Current;
		}
		
		//a unit of the player on turn, alive, neither white nor in a fortress, that has not acted this turn
		public bool UnitCanGo(MonsterBallUnit unit)
		{
			return unit.Owner == Current && !unit.Dead && unit.Mode != MonsterBallUnitMode.Fortress && !unit.Acted;
		}
	}
}
