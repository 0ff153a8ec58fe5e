/*
 * Each action checks its legality against the shared Combat.Model. On failure, it returns a list
 * holding only a miss or illegal event. Otherwise it changes the model through MBActionHelper,
 * adding events in the order the view plays them. It then finishes with EndAction on the action's
 * tile, or on 0 for a turn pass. Ball and Attacker are looked up again from the model by UnitId on
 * every read.
 */
using System.Collections;
using NetworkedCombatEngine;

namespace MonsterBallModel
{
	//Moves a ball to an empty tile within its reach; the tile then acts on it
	public class MoveAction : BaseAction
	{
		public MonsterBallUnit Ball
		{
			get
			{
				return Combat.Model.GetUnit(UnitId);
			}
		}
		
		public override ArrayList Perform()
		{
			ArrayList events = new ArrayList();
			MBTileModel tile = (MBTileModel)Combat.Model.Grid.GetTile(TileId);
			ArrayList path = MBActionHelper.FindPath(Ball, tile);
			// The path may hold at most AP + 1 entries: with the default AP of 3, a path of 4
			// passes and one of 5 is illegal; an empty path means there is no way there.
			if (!tile.IsEmpty() || path.Count == 0 || path.Count > Ball.AP + 1)
			{
				events.Add(new MoveIllegalEvent());
				return events;
			}
			MBActionHelper.Move(Ball, path, path.Count, events);
			MBActionHelper.Arrive(Ball, tile, events);
			return MBActionHelper.EndAction(events, TileId);
		}
	}
	
	//Attacks the ball on a tile within reach, from the tile next to it on the way
	public class AttackAction : BaseAction
	{
		public MonsterBallUnit Attacker
		{
			get
			{
				return Combat.Model.GetUnit(UnitId);
			}
		}
		
		public override ArrayList Perform()
		{
			ArrayList events = new ArrayList();
			TileModel tile = Combat.Model.Grid.GetTile(TileId);
			MonsterBallUnit defender = Combat.Model.GetUnit(tile.UnitId);
			ArrayList path = MBActionHelper.FindPath(Attacker, tile);
			if (defender == null || defender == Attacker || path.Count == 0 || path.Count > Attacker.AP + 1)
			{
				events.Add(new AttackMissedEvent());
				return events;
			}
			// Moves over one entry fewer than the path holds, so the attacker stops before the
			// path's last entry and attacks from there.
			MBActionHelper.Move(Attacker, path, path.Count - 1, events);
			MBActionHelper.Attack(Attacker, defender, events);
			return MBActionHelper.EndAction(events, TileId);
		}
	}
	
	//Shoots an enemy or white ball anywhere with the bazooka that the ball carries
	public class BazookaAction : BaseAction
	{
		public override ArrayList Perform()
		{
			ArrayList events = new ArrayList();
			MonsterBallUnit shooter = Combat.Model.GetUnit(UnitId);
			MonsterBallUnit target = Combat.Model.GetUnit(Combat.Model.Grid.GetTile(TileId).UnitId);
			// A white ball has no owner, so a shooter of either side may hit it; only a target of
			// the shooter's own side misses.
			if (target == null || target.Owner == shooter.Owner)
			{
				events.Add(new AttackMissedEvent());
				return events;
			}
			events.Add(new BazookaEvent { Attacker = shooter, Defender = target });
			MBActionHelper.Kill(target);
			// The bazooka is spent: the shooter goes back to Normal, and Acted keeps UnitCanGo
			// from letting it act again this turn.
			shooter.Mode = MonsterBallUnitMode.Normal;
			shooter.Acted = true;
			return MBActionHelper.EndAction(events, TileId);
		}
	}
	
	//Passes the turn: the next player's balls leave their fortresses, and its sick balls cough
	public class NextTurnAction : BaseAction
	{
		public override ArrayList Perform()
		{
			MBModel model = Combat.Model;
			// Players holds green at index 0 and red at 1, so 2 - PlayerId picks the other side:
			// PlayerId 1 gives red, and 2 gives green.
			Player next = Combat.PlayerManager.Players[2 - PlayerId];
			ArrayList events = new ArrayList();
			// Forced is judged for the player who passes, before Current switches on the next
			// line.
			events.Add(new NextTurnEvent { NewPlayer = next, Forced = MBActionHelper.NoMoveAvaliable(model, Player) });
			Combat.TurnController.Current = next;
			foreach (MonsterBallUnit unit in model.GetAlifeUnitsForPlayer(next))
			{
				unit.Acted = false;
				if (unit.Mode == MonsterBallUnitMode.Fortress)
				{
					unit.Mode = MonsterBallUnitMode.Normal;
					events.Add(new FortressTileEvent { Tile = (MBTileModel)model.Grid.GetTile(unit.TileId), Activated = false });
				}
				if (unit.Sick)
				{
					// A sick ball loses one size at each of its owner's turns and is killed at 0,
					// so a size 2 ball ruptures at its second turn.
					unit.Size--;
					events.Add(new CoughEvent { Unit = unit });
					if (unit.Size == 0)
					{
						MBActionHelper.Kill(unit);
						events.Add(new UnitRuptureEvent { Unit = unit });
					}
				}
			}
			return MBActionHelper.EndAction(events, 0);
		}
	}
}
