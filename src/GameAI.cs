using System;
using System.Diagnostics;
using System.Linq;
using MonsterBallModel;
using NetworkedCombatEngine;

//The computer's side: a winning attack or bazooka shot, else the move nearest to an enemy, else the next turn
public class GameAI
{
	//milliseconds spent, and how many units and decisions were weighed
	public class AIStatistics
	{
		public float TotalTime;
		public float SelectionTime;
		public float TreeTime;
		public int SelectedGroupsCount;
		public int DecisionsCount;
	}
	
	public Player Player;
	public bool DecisionMakerCalled;
	public bool DecisionReady;
	public Exception DecisionException;
	public AIStatistics Statistics = new AIStatistics();
	
	private MonsterBallUnit unit;
	private TileModel target;
	
	public GameAI(Player player)
	{
		Player = player;
	}
	
	public void MakeDecision()
	{
		DecisionMakerCalled = true;
		try
		{
			Decide();
			DecisionReady = true;
		}
		catch (Exception e)
		{
			DecisionException = e;
		}
	}
	
	void Decide()
	{
		Stopwatch watch = Stopwatch.StartNew();
		MBModel model = Combat.Model;
		MonsterBallUnit[] units = model.Units.Where(Combat.TurnController.UnitCanGo).ToArray();
		MonsterBallUnit[] targets = model.Units.Where(u => !u.Dead && u.Owner != Player).ToArray();
		Statistics.SelectionTime = watch.ElapsedMilliseconds;
		Statistics.SelectedGroupsCount = units.Length;
		unit = null;
		int best = int.MaxValue;
		foreach (MonsterBallUnit u in units)
		{
			foreach (MonsterBallUnit t in targets)
			{
				TileModel tile = model.Grid.GetTile(t.TileId);
				if (u.Mode == MonsterBallUnitMode.Bazooka || t.Mode != MonsterBallUnitMode.Fortress && t.Size < u.Size && Reaches(u, tile))
				{
					Choose(u, tile, -1, ref best);
				}
			}
			foreach (TileModel tile in model.Grid.FindTilesInRange(model.Grid.GetTile(u.TileId), u.AP))
			{
				if (u.Mode != MonsterBallUnitMode.Bazooka && tile.IsEmpty() && Reaches(u, tile))
				{
					Choose(u, tile, targets.Where(t => t.Owner != null).Select(t => model.Grid.GetTile(t.TileId).Distance(tile)).DefaultIfEmpty(0).Min(), ref best);
				}
			}
		}
		Statistics.DecisionsCount++;
		Statistics.TreeTime = watch.ElapsedMilliseconds - Statistics.SelectionTime;
		Statistics.TotalTime = watch.ElapsedMilliseconds;
	}
	
	bool Reaches(MonsterBallUnit u, TileModel tile)
	{
		int nodes = MBActionHelper.FindPath(u, tile).Count;
		return nodes > 0 && nodes <= u.AP + 1;
	}
	
	//keeps the action of the lowest score: a winning one scores -1, a move its distance to the nearest enemy
	void Choose(MonsterBallUnit u, TileModel tile, int score, ref int best)
	{
		if (score < best)
		{
			best = score;
			unit = u;
			target = tile;
		}
	}
	
	//acts through the controller, then is ready for the next decision
	public void PerformDecision()
	{
		GameController controller = UnityEngine.GameObject.Find("Game").GetComponent(typeof(GameController)) as GameController;
		ClearDecision();
		if (unit == null)
		{
			controller.NextPlayer();
		}
		else
		{
			controller.UnitAction(unit, target);
		}
	}
	
	public void ClearDecision()
	{
		DecisionMakerCalled = false;
		DecisionReady = false;
		DecisionException = null;
	}
}
