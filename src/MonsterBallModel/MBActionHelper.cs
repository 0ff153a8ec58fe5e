/*
 * Applies the game rules to the model that Combat holds: moving, placing and killing balls,
 * resolving attacks, the effect of the tile a ball lands on, and the end-of-game check. Each step
 * appends its result events to the list the caller passes, so the order of calls fixes the order
 * the view plays them. EndAction inserts at the front of that list and appends at its end, so it
 * wraps whatever earlier steps added.
 */
using System.Collections;
using System.Linq;
using AStar;
using NetworkedCombatEngine;

namespace MonsterBallModel
{
	//The rules that the actions share
	public static class MBActionHelper
	{
		public static bool NoMoveAvaliable(MBModel model, Player player)
		{
			// true when none of the player's living balls may still go this turn, and also when
			// the player has none left
			return !model.GetAlifeUnitsForPlayer(player).Cast<MonsterBallUnit>().Any(Combat.TurnController.UnitCanGo);
		}
		
		public static ArrayList FindPath(MonsterBallUnit unit, TileModel tile)
		{
			HexGrid grid = Combat.Model.Grid;
			HexNode goal = new HexNode(tile, grid, null, null, 0);
			// the path is read from the search object's Solution once the search has run
			MonsterBallHelper.Astar.FindPath(new HexNode(grid.GetTile(unit.TileId), grid, null, goal, 0), goal);
			return MonsterBallHelper.Astar.Solution;
		}
		
		//moves the unit along the first count nodes of the path; the unit has acted
		public static void Move(MonsterBallUnit unit, ArrayList path, int count, ArrayList events)
		{
			ArrayList points = new ArrayList();
			// node 0 is the start tile, so points holds the nodes after it up to index count - 1;
			// for example, count 3 gives the ids of path[1] and path[2]
			for (int i = 1; i < count; i++)
			{
				points.Add(((HexNode)path[i]).Tile.Id);
			}
			events.Add(new MoveOKEvent { MovePoints = points });
			// count must be between 1 and the path length, or path[count - 1] throws
			Place(unit, ((HexNode)path[count - 1]).Tile);
			unit.Acted = true;
		}
		
		public static void Place(MonsterBallUnit unit, TileModel tile)
		{
			// clears the old tile first, so it no longer points at the unit
			Leave(unit);
			unit.TileId = tile.Id;
			tile.UnitId = unit.Id;
		}
		
		public static void Kill(MonsterBallUnit unit)
		{
			Leave(unit);
			unit.Dead = true;
		}
		
		private static void Leave(MonsterBallUnit unit)
		{
			TileModel tile = Combat.Model.Grid.GetTile(unit.TileId);
			// the tile is cleared only while it still points at this unit, so a tile another ball
			// has taken over keeps that ball
			if (tile.UnitId == unit.Id)
			{
				tile.UnitId = 0;
			}
		}
		
		//own ball: merge, split at once over size 4; else the bigger one wins, equal ones both die, a fortress always holds
		public static void Attack(MonsterBallUnit attacker, MonsterBallUnit defender, ArrayList events)
		{
			AttackEvent attack = new AttackEvent { Attacker = attacker, Defender = defender };
			events.Add(attack);
			if (defender.Owner == attacker.Owner)
			{
				attack.Result = AttackResult.Merge;
				// taken before Kill, since the split-off ball is placed on the tile the attacker
				// leaves
				TileModel last = Combat.Model.Grid.GetTile(attacker.TileId);
				defender.Size += attacker.Size;
				Kill(attacker);
				if (defender.Size > 4)
				{
					// for example, 3 and 3 make 6, which splits into two balls of (6 + 1) / 2 = 3;
					// a total of 5 also gives two balls of 3, so an odd total grows by one
					defender.Size = (defender.Size + 1) / 2;
					MonsterBallUnit added = Combat.Model.AddUnit(attacker.Owner, last, defender.Size);
					events.Add(new UnitSplittedEvent { Unit = defender, NewUnit = added, SplitTileId = -1, Size = defender.Size, AfterMerge = true });
				}
				return;
			}
			// for example, 3 against 2 succeeds, 2 against 2 is a draw, and 3 against a fortress
			// of size 1 fails
			bool fails = defender.Mode == MonsterBallUnitMode.Fortress || attacker.Size < defender.Size;
			attack.Result = fails ? AttackResult.Fail : attacker.Size > defender.Size ? AttackResult.Success : AttackResult.Draw;
			if (attack.Result != AttackResult.Fail)
			{
				// the defender dies on both a success and a draw
				Kill(defender);
			}
			if (attack.Result == AttackResult.Success)
			{
				// the defender keeps its TileId after Kill and its tile was just emptied, so the
				// attacker moves onto it
				Place(attacker, Combat.Model.Grid.GetTile(defender.TileId));
			}
			else
			{
				// a failure and a draw both kill the attacker
				Kill(attacker);
			}
		}
		
		//what a tile does to a ball that moved onto it; a secret tile shows itself first
		public static void Arrive(MonsterBallUnit unit, MBTileModel tile, ArrayList events)
		{
			MBModel model = Combat.Model;
			if (tile.Secret)
			{
				tile.Secret = false;
				events.Add(new SecretRevealEvent { Tile = tile, Type = tile.Type });
			}
			TileModel right = model.Grid.GetRight(tile);
			TileModel left = model.Grid.GetLeft(tile);
			// the right neighbour is preferred, then the left; null when neither is empty, which
			// makes split, clone and phantom tiles refuse
			TileModel free = right != null && right.IsEmpty() ? right : left != null && left.IsEmpty() ? left : null;
			// living enemies only, nearest first; balls without an owner are left out, so they are
			// never catapult targets or explosion victims
			MonsterBallUnit[] enemies = model.Units.Where(u => !u.Dead && u.Owner != null && u.Owner != unit.Owner).OrderBy(u => model.Grid.GetTile(u.TileId).Distance(tile)).ToArray();
			switch (tile.Type)
			{
				case TileType.Bazooka:
					unit.Mode = MonsterBallUnitMode.Bazooka;
					events.Add(new OnTileEvent { Unit = unit, Type = tile.Type });
					break;
				case TileType.Fortress:
					unit.Mode = MonsterBallUnitMode.Fortress;
					events.Add(new FortressTileEvent { Tile = tile, Activated = true });
					break;
				case TileType.Sickness:
					unit.Sick = true;
					events.Add(new SicknessEvent { Unit = unit });
					break;
				case TileType.Clone:
				case TileType.Split:
					bool clone = tile.Type == TileType.Clone;
					// a split needs a size of 2 or more, while a clone needs only a free neighbour
					if (free == null || !clone && unit.Size < 2)
					{
						events.Add(new TileRefusedEvent());
						break;
					}
					// for example, a split of size 5 makes a new ball of 2 and the unit keeps 3; a
					// clone of size 5 makes a new ball of 5 and the unit keeps 5
					int size = clone ? unit.Size : unit.Size / 2;
					unit.Size -= clone ? 0 : size;
					events.Add(new UnitSplittedEvent { Unit = unit, NewUnit = model.AddUnit(unit.Owner, free, size), SplitTileId = tile.Id, Size = size, Clone = clone });
					break;
				case TileType.Catapult:
					if (enemies.Length == 0)
					{
						events.Add(new TileRefusedEvent());
						break;
					}
					events.Add(new CatapultEvent { Unit = unit, CatapultId = tile.Id, TargetUnit = enemies[0] });
					// the attack rules decide the outcome, so a smaller ball thrown at the nearest
					// enemy dies
					Attack(unit, enemies[0], events);
					break;
				case TileType.Explosion:
					// enemies within distance 2 of the tile are killed, and the mover's own balls
					// are spared
					ArrayList exploded = new ArrayList(enemies.Where(u => model.Grid.GetTile(u.TileId).Distance(tile) <= 2).ToList());
					foreach (MonsterBallUnit u in exploded)
					{
						Kill(u);
					}
					events.Add(new ExplosionTileEvent { Tile = tile, ExplodedUnits = exploded });
					// explosion, extra-turn and phantom tiles work once, then become normal
					tile.Type = TileType.Normal;
					break;
				case TileType.ExtraTurn:
					foreach (MonsterBallUnit u in model.GetAlifeUnitsForPlayer(unit.Owner))
					{
						// every living ball of the owner, the mover included, may act again
						u.Acted = false;
					}
					events.Add(new ExtraTurnEvent { TileId = tile.Id });
					tile.Type = TileType.Normal;
					break;
				case TileType.Phantom:
					events.Add(free == null ? (IResultEvent)new TileRefusedEvent() : new BallAddedEvent { Unit = model.AddUnit(null, free, 1) });
					tile.Type = TileType.Normal;
					break;
				// a base acts only in base-capturing games and only when it is not the mover's
				// own; otherwise it falls to the default case
				case TileType.Base when model.Game == MonsterBallGame.BaseCapturing && tile.BaseOwner != unit.Owner.Tag:
					// setting Winner is what makes EndAction finish the game even while both sides
					// still have balls
					Combat.PlayerManager.Winner = unit.Owner;
					events.Add(new BaseCaptureEvent { TileId = tile.Id });
					break;
				default:
					events.Add(new OnTileEvent { Unit = unit, Type = tile.Type });
					break;
			}
		}
		
		//a side with no balls left loses, and both sides: a draw; the action that ends the game is wrapped in slow motion and the camera effect
		public static ArrayList EndAction(ArrayList events, int tileId)
		{
			PlayerManager players = Combat.PlayerManager;
			// each side is judged only by whether it has living balls
			bool green = Combat.Model.GetAlifeUnitsForPlayer(players.Players[0]).Count > 0;
			bool red = Combat.Model.GetAlifeUnitsForPlayer(players.Players[1]).Count > 0;
			if (!green && !red)
			{
				Combat.State = CombatState.Draw;
			}
			else if (players.Winner != null || !green || !red)
			{
				// a winner already set by a base capture is kept; otherwise the side with balls
				// left wins
				players.Winner = players.Winner ?? players.Players[green ? 0 : 1];
				Combat.State = CombatState.Finished;
			}
			if (Combat.State != CombatState.Game)
			{
				// inserted at 0 and 1 so slow motion and the camera start before the action's own
				// events, with normal speed restored after them
				events.Insert(0, new TimeScaleEvent { TimeScale = 0.5f });
				events.Insert(1, new CameraAnimationEvent { ParentTileId = tileId, CameraPrefab = "WinCamera" });
				events.Add(new TimeScaleEvent { TimeScale = 1 });
			}
			return events;
		}
	}
}
