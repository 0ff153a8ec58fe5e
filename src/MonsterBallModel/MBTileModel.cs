using NetworkedCombatEngine;

namespace MonsterBallModel
{
	public enum TileType { Normal, Bazooka, Fortress, Sickness, Clone, Split, Catapult, Explosion, ExtraTurn, Phantom, Base }
	
	//A tile of the game: its type, whether it is still secret, and the tag of a base's owner
	public class MBTileModel : TileModel
	{
		public bool Secret;
		public string BaseOwner;
		
		public new TileType Type
		{
			get
			{
				return (TileType)base.Type;
			}
			set
			{
				base.Type = (int)value;
			}
		}
	}
}
