/*
 * Builds small levels with Play.Level, starts a single-player combat on each through Combat.Init,
 * resolves actions with Combat.ActionResolver and compares the events that come back as a
 * space-joined string. Combat state is static, so every Game call replaces the model before it.
 * For that reason, tests that restart a level read Combat.Model instead of an earlier returned
 * model. Units get ids from 1 in the order they are listed, and tile ids run row by row from 1.
 * For example, in a 7-wide grid tile 14 is row 1, column 6.
 */
using System.Collections;
using System.Linq;
using MonsterBallModel;
using NetworkedCombatEngine;
using Xunit;

public class ModelTests
{
	static MBModel Game(string rows, string units, string mode = "Annihilation")
	{
		Combat.Init(Play.Level(rows, units, mode), CombatTypes.SinglePlayer, "G", "R");
		return Combat.Model;
	}

	static string Act<T>(int unit, int tile) where T : BaseAction, new()
	{
		// The action is always made for the player whose turn it is.
		ArrayList events = Combat.ActionResolver.Resolve(new T { PlayerId = Combat.TurnController.Current.Id, UnitId = unit, TileId = tile });
		// An AttackEvent is shown by its Result, so success, fail, draw and merge can be told
		// apart. Every other event is shown by its type name without "Event".
		return string.Join(" ", events.Cast<object>().Select(e => e is AttackEvent ? ((AttackEvent)e).Result.ToString() : e.GetType().Name.Replace("Event", "")));
	}

	/// <summary>
	/// Adds a red and a green ball far from the fight, so that both sides keep a ball and the game
	/// does not end. An ending adds TimeScale and CameraAnimation events to the string.
	/// </summary>
	const string Far = ";red 1 6 1;green 1 5 1";

	[Fact]
	public void LevelsLoadTilesGapsSecretsBasesAndUnits()
	{
		MBModel m = Game("G ?E - .|. . R .", "green 0 0 2;red 1 3 1;white 1 0 1", "BaseCapturing");
		// Eight codes less the "-" gap at (0,2) give 7 tiles.
		Assert.Equal(7, m.Grid.Tiles.Count);
		Assert.Null(m.Grid.GetTile(0, 2));
		MBTileModel secret = (MBTileModel)m.Grid.GetTile(0, 1);
		Assert.True(secret.Secret);
		Assert.Equal(TileType.Explosion, secret.Type);
		Assert.Equal(m.Grid.GetTile(0, 0), m.GetBase("green"));
		Assert.Equal(m.Grid.GetTile(1, 2), m.GetBase("red"));
		Assert.Equal(MonsterBallUnitMode.White, m.GetUnit(3).Mode);
		Assert.Equal(0, m.GetUnit(3).OwnerId);
		// Distances are in steps between tiles: (0,1) to (1,1) is 1, and (0,0) to (1,1) is 2.
		Assert.Equal(1, m.Grid.GetTile(0, 1).Distance(m.Grid.GetTile(1, 1)));
		Assert.Equal(2, m.Grid.GetTile(0, 0).Distance(m.Grid.GetTile(1, 1)));
	}

	[Fact]
	public void AttacksSucceedFailDrawOrMerge()
	{
		Game(". . . . . . .|. . . . . . .", "green 0 0 3;red 0 3 2" + Far);
		// Tile 4 is (0,3), held by the size-2 red ball, so the size-3 green ball wins and takes
		// the tile.
		Assert.Equal("MoveOK Success", Act<AttackAction>(1, 4));
		Assert.Equal(4, Combat.Model.GetUnit(1).TileId);
		Assert.True(Combat.Model.GetUnit(2).IsDead());
		Game(". . . . . . .|. . . . . . .", "green 0 0 1;red 0 2 2" + Far);
		Assert.Equal("MoveOK Fail", Act<AttackAction>(1, 3));
		Assert.True(Combat.Model.GetUnit(1).IsDead() && Combat.Model.Grid.GetTile(2).IsEmpty());
		Game(". . . . . . .|. . . . . . .", "green 0 0 2;red 0 1 2;green 0 5 1" + Far);
		Assert.Equal("MoveOK Draw", Act<AttackAction>(1, 2));
		Assert.True(Combat.Model.GetUnit(1).IsDead() && Combat.Model.GetUnit(2).IsDead());
		Game(". F . . . . .|. . . . . . .", "green 0 0 4;red 0 2 1" + Far);
		Combat.Model.GetUnit(2).Mode = MonsterBallUnitMode.Fortress;
		Assert.Equal("MoveOK Fail", Act<AttackAction>(1, 3));
		Game(". . . . . . .|. . . . . . .", "green 0 0 3;green 0 3 2" + Far);
		// Merging sizes 3 and 2 gives 5. That splits into the target ball of size 3 and a new unit
		// 5 of size 3 on tile 3, the tile before the target, and the attacker dies.
		Assert.Equal("MoveOK Merge UnitSplitted", Act<AttackAction>(1, 4));
		MonsterBallUnit added = Combat.Model.GetUnit(5);
		Assert.Equal(3, Combat.Model.GetUnit(2).Size);
		Assert.Equal(3, added.Size);
		Assert.Equal(3, added.TileId);
		Assert.True(Combat.Model.GetUnit(1).IsDead());
		Game(". . . . . . .|. . . . . . .", "green 0 0 1;green 0 1 2" + Far);
		Assert.Equal("MoveOK Merge", Act<AttackAction>(1, 2));
		Assert.Equal(3, Combat.Model.GetUnit(2).Size);
		Game(". . . . . . .|. . . . . . .", "green 0 0 2;red 0 1 1;green 0 3 1" + Far);
		Combat.Model.GetUnit(1).Mode = MonsterBallUnitMode.Bazooka;
		// Tile 4 holds the bazooka's own green ball, so the shot misses. Tile 14 is the far red
		// ball from Far, and the hit resets the mode to Normal.
		Assert.Equal("AttackMissed", Act<BazookaAction>(1, 4));
		Assert.Equal("Bazooka", Act<BazookaAction>(1, 7 + 7));
		Assert.Equal(MonsterBallUnitMode.Normal, Combat.Model.GetUnit(1).Mode);
	}

	[Fact]
	public void EachTileActsOnArrival()
	{
		string[] expected =
		{
			". OnTile", "B OnTile", "F FortressTile", "S Sickness", "C UnitSplitted", "D UnitSplitted", "K Catapult Success",
			"E ExplosionTile", "T ExtraTurn", "P BallAdded", "?B SecretReveal OnTile"
		};
		foreach (string[] e in expected.Select(x => x.Split(new[] { ' ' }, 2)))
		{
			// Each tile code is put at (0,2), which is tile 3 in these 5-wide rows, and the size-3
			// green ball moves onto it. The two red balls are units 2 and 3, so any unit a tile
			// adds is unit 4.
			MBModel m = Game(". . " + e[0] + " . .|. . . . .|. . . . .", "green 0 0 3;red 1 3 1;red 2 4 2");
			Assert.Equal("MoveOK " + e[1], Act<MoveAction>(1, 3));
			MonsterBallUnit ball = m.GetUnit(1);
			MonsterBallUnit added = m.GetUnit(4);
			switch (e[0])
			{
				case "B":
					Assert.Equal(MonsterBallUnitMode.Bazooka, ball.Mode);
					break;
				case "F":
					Assert.Equal(MonsterBallUnitMode.Fortress, ball.Mode);
					break;
				case "S":
					Assert.True(ball.Sick);
					break;
				case "C":
				case "D":
					// Tile C leaves both balls at size 3. Tile D splits 3 into 2 and 1. Either way
					// the new ball lands on tile 4.
					Assert.Equal(e[0] == "C" ? 3 : 1, added.Size);
					Assert.Equal(e[0] == "C" ? 3 : 2, ball.Size);
					Assert.Equal(4, added.TileId);
					break;
				case "K":
					Assert.Equal(m.GetUnit(2).TileId, ball.TileId);
					break;
				case "E":
					Assert.True(m.GetUnit(2).IsDead());
					Assert.False(m.GetUnit(3).IsDead());
					Assert.Equal(TileType.Normal, ((MBTileModel)m.Grid.GetTile(3)).Type);
					break;
				case "T":
					Assert.True(Combat.TurnController.UnitCanGo(ball));
					break;
				case "P":
					Assert.Equal(MonsterBallUnitMode.White, added.Mode);
					Assert.Equal(TileType.Normal, ((MBTileModel)m.Grid.GetTile(3)).Type);
					break;
				case "?B":
					Assert.False(((MBTileModel)m.Grid.GetTile(3)).Secret);
					break;
			}
		}
		// A size-1 ball cannot be split, so the D tile refuses it.
		Game(". . D . .|. . . . .", "green 0 0 1;red 1 4 1");
		Assert.Equal("MoveOK TileRefused", Act<MoveAction>(1, 3));
		Game("R . G . .|. . . . .", "green 0 0 1;red 1 4 1", "BaseCapturing");
		Assert.Equal("MoveOK OnTile", Act<MoveAction>(1, 3));
		// Red's ball stands at (0,4), and Players[1] plays red. Moving onto green's base at tile 3
		// captures it and gives red the win.
		Game("R . G . .|. . . . .", "red 0 4 1;green 1 4 1", "BaseCapturing");
		Combat.TurnController.Current = Combat.PlayerManager.Players[1];
		Assert.Equal("TimeScale CameraAnimation MoveOK BaseCapture TimeScale", Act<MoveAction>(1, 3));
		Assert.Equal("red", Combat.PlayerManager.GetWinner().Tag);
	}

	[Fact]
	public void TurnStartFreesFortressesAndMakesSickBallsCough()
	{
		MBModel m = Game(". . . . .|. . . . .", "green 0 0 2;green 0 2 1;green 0 4 3;red 1 4 1");
		m.GetUnit(1).Mode = MonsterBallUnitMode.Fortress;
		m.GetUnit(2).Sick = true;
		m.GetUnit(3).Sick = true;
		// Unit 3 moves from tile 5 to tile 4 and then cannot act again this turn.
		Assert.Equal("MoveOK OnTile", Act<MoveAction>(3, 4));
		Assert.False(Combat.TurnController.UnitCanGo(m.GetUnit(3)));
		Assert.Equal("NextTurn", Act<NextTurnAction>(0, 0));
		// Green's next turn frees the fortress. The size-1 sick ball coughs and ruptures, so it
		// dies. The size-3 sick ball coughs and drops to size 2.
		Assert.Equal("NextTurn FortressTile Cough UnitRupture Cough", Act<NextTurnAction>(0, 0));
		Assert.Equal(MonsterBallUnitMode.Normal, m.GetUnit(1).Mode);
		Assert.True(m.GetUnit(2).IsDead());
		Assert.Equal(2, m.GetUnit(3).Size);
		Assert.True(Combat.TurnController.UnitCanGo(m.GetUnit(3)));
		m.GetUnit(1).Acted = m.GetUnit(3).Acted = true;
		// With both of green's living balls marked as acted, the resolved turn change is flagged
		// as forced.
		Assert.True(((NextTurnEvent)Combat.ActionResolver.Resolve(new NextTurnAction { PlayerId = 1 })[0]).Forced);
	}

	[Fact]
	public void TheGameEndsWhenASideHasNoBallsLeft()
	{
		Game(". . . . .", "green 0 0 2;red 0 2 1");
		// Size 2 beats size 1 and leaves red without balls, so the combat finishes and its events
		// are wrapped in TimeScale and CameraAnimation.
		Assert.Equal("TimeScale CameraAnimation MoveOK Success TimeScale", Act<AttackAction>(1, 3));
		Assert.Equal(CombatState.Finished, Combat.State);
		Assert.Equal("green", Combat.PlayerManager.GetWinner().Tag);
		// Two size-2 balls draw, both die, and the combat ends as a draw with no winner.
		Game(". . . . .", "green 0 0 2;red 0 2 2");
		Act<AttackAction>(1, 3);
		Assert.Equal(CombatState.Draw, Combat.State);
		Assert.Null(Combat.PlayerManager.GetWinner());
	}

	[Fact]
	public void PathsCrossEmptyTilesWithinReach()
	{
		MBModel m = Game(". . . . . .|. . . . . .|. . . . . .", "green 0 0 1;red 0 1 1;red 1 0 1;red 2 5 1");
		// Reds at (0,1) and (1,0) box in the green ball, so no path exists.
		Assert.Empty(MBActionHelper.FindPath(m.GetUnit(1), m.Grid.GetTile(0, 3)));
		Game(". . . . . .|. . . . . .|. . . . . .", "green 0 0 4;red 0 1 1;red 2 5 1");
		// With only (0,1) blocked, the path to (0,3) detours through row 1 and has 5 tiles.
		Assert.Equal(5, MBActionHelper.FindPath(Combat.Model.GetUnit(1), Combat.Model.Grid.GetTile(0, 3)).Count);
		// Tile 4 is (0,3), reachable only by that detour, and tile 2 holds a red ball. Both moves
		// are refused. Tile 18 is the red ball at (2,5), and tile 9 is the free tile (1,2).
		Assert.Equal("MoveIllegal", Act<MoveAction>(1, 4));
		Assert.Equal("MoveIllegal", Act<MoveAction>(1, 2));
		Assert.Equal("AttackMissed", Act<AttackAction>(1, 18));
		Assert.Equal("MoveOK OnTile", Act<MoveAction>(1, 9));
	}

	[Fact]
	public void AnActionReadBackFromXmlGivesTheSameEvents()
	{
		Game(". . . . .|. . . . .", "green 0 0 3;red 0 3 1;red 1 4 1");
		AttackAction action = new AttackAction { PlayerId = 1, UnitId = 1, TileId = 4 };
		string events = Act<AttackAction>(1, 4);
		// The action object is never resolved itself. Act resolves an equal action, and this
		// object is only serialized.
		string xml = action.GetXml(true);
		Game(". . . . .|. . . . .", "green 0 0 3;red 0 3 1;red 1 4 1");
		Assert.Equal(events, string.Join(" ", Combat.ActionResolver.Resolve(BaseAction.FromXml(xml)).Cast<object>().Select(e => e is AttackEvent ? ((AttackEvent)e).Result.ToString() : e.GetType().Name.Replace("Event", ""))));
	}
}
