using NetworkedCombatEngine;

namespace MonsterBallModel
{
	public enum MonsterBallUnitMode { Normal, Bazooka, Fortress, White }
	
	public enum AttackResult { Success, Fail, Draw, Merge }
	
	//A ball: its owner (none for a white ball), tile, size 1..4, move range and mode
	public class MonsterBallUnit
	{
		public int Id;
		public string Name;
		public Player Owner;
		public int TileId;
		public int Size;
		public int AP = 3;
		public MonsterBallUnitMode Mode;
		public bool Sick;
		public bool Acted;
		public bool Dead;
		
		public int OwnerId
		{
			get
			{
				return Owner == null ? 0 : Owner.Id;
			}
		}
		
		public bool IsDead()
		{
			return Dead;
		}
	}
}
