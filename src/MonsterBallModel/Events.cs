using System.Collections;
using NetworkedCombatEngine;

//What an action did, in the order the game view plays it
namespace MonsterBallModel
{
	//the tiles a ball went through, after its start
	public class MoveOKEvent : IResultEvent
	{
		public ArrayList MovePoints;
	}
	
	//a move out of reach
	public class MoveIllegalEvent : IResultEvent
	{
	}
	
	public class AttackEvent : IResultEvent
	{
		public MonsterBallUnit Attacker;
		public MonsterBallUnit Defender;
		public AttackResult Result;
	}
	
	//an attack out of reach
	public class AttackMissedEvent : IResultEvent
	{
	}
	
	public class BazookaEvent : IResultEvent
	{
		public MonsterBallUnit Attacker;
		public MonsterBallUnit Defender;
	}
	
	//a sick ball that coughed itself away
	public class UnitRuptureEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
	}
	
	//a ball split in two, or cloned; SplitTileId is -1 after a merge
	public class UnitSplittedEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
		public MonsterBallUnit NewUnit;
		public int SplitTileId;
		public int Size;
		public bool AfterMerge;
		public bool Clone;
	}
	
	public class ExplosionTileEvent : IResultEvent
	{
		public MBTileModel Tile;
		public ArrayList ExplodedUnits;
	}
	
	public class BallAddedEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
	}
	
	public class CatapultEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
		public int CatapultId;
		public MonsterBallUnit TargetUnit;
	}
	
	public class SecretRevealEvent : IResultEvent
	{
		public MBTileModel Tile;
		public TileType Type;
	}
	
	public class CoughEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
	}
	
	public class BaseCaptureEvent : IResultEvent
	{
		public int TileId;
	}
	
	public class ExtraTurnEvent : IResultEvent
	{
		public int TileId;
	}
	
	//a tile that could not act on the ball
	public class TileRefusedEvent : IResultEvent
	{
	}
	
	//a ball arrived on a tile that only gives it a mode, or nothing
	public class OnTileEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
		public TileType Type;
	}
	
	public class SicknessEvent : IResultEvent
	{
		public MonsterBallUnit Unit;
	}
	
	//a ball entered a fortress, or left it at its turn's start
	public class FortressTileEvent : IResultEvent
	{
		public MBTileModel Tile;
		public bool Activated;
	}
	
	//Forced when the player had no move left
	public class NextTurnEvent : IResultEvent
	{
		public Player NewPlayer;
		public bool Forced;
	}
	
	//the camera effect at the tile that decided the game; 0 for none
	public class CameraAnimationEvent : IResultEvent
	{
		public int ParentTileId;
		public string CameraPrefab;
		public float PrefabRotation;
	}
	
	public class TimeScaleEvent : IResultEvent
	{
		public float TimeScale;
	}
}
