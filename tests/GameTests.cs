/*
 * Checks the running game against its model: that a level written as text becomes the matching
 * board and balls, that selecting a ball shows its reach and cursors, that each action and special
 * tile plays through without logged errors, and how turns pass, games end and the end-game dialog
 * works. The last test drives FiniteStateMachine on its own. ScreenMatchesModel is the shared
 * check, comparing each unit and tile in Combat.Model with its object in BallsGameView.
 */
using System.Linq;
using MonsterBallModel;
using NetworkedCombatEngine;
using UnityEngine;
using Xunit;

public class GameTests
{
	const string Board = ". . . . .|. . . . .|. . . . .";

	// Each ball stands on its tile at its size, dead ones are gone, and each special tile shows its object.
	static void ScreenMatchesModel()
	{
		BallsGameView view = BallsGameView.Instance;
		foreach (MonsterBallUnit unit in Combat.Model.Units)
		{
			GameObject ball = view.GetBallObject(unit);
			Assert.Equal(unit.IsDead(), ball == null);
			if (ball != null)
			{
				Vector3 tile = view.grid.GetTile(unit.TileId).transform.position;
				// Only x and z are compared, to three decimals, so the ball's height is free.
				Assert.Equal(tile.x, ball.transform.position.x, 3);
				Assert.Equal(tile.z, ball.transform.position.z, 3);
				// Scale grows by a quarter per size step: size 1 gives 0.75 and size 3 gives 1.25.
				Assert.Equal(0.5f + 0.25f * unit.Size, ball.transform.localScale.x, 3);
				Assert.Equal(unit.Mode == MonsterBallUnitMode.Bazooka, ((BallView)ball.GetComponent(typeof(BallView))).bazooka.active);
			}
		}
		foreach (MBTileModel tile in Combat.Model.Grid.Tiles)
		{
			GameObject obj = view.grid.GetTile(tile.Id).GetTileObject();
			// Normal and secret tiles must show no object, and any other tile shows one named
			// after its TileType, as Base or Fortress.
			Assert.Equal(tile.Secret || tile.Type == TileType.Normal ? null : tile.Type.ToString(), obj == null ? null : obj.name);
		}
	}

	[Fact]
	public void AGameStartsOnTheActiveLevel()
	{
		Play p = Play.Game("Hotseat", Play.Level(". F . . G|. ?E . . R", "green 0 0 2;red 1 3 3;white 1 0 1", "BaseCapturing"));
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		ScreenMatchesModel();
		// The third Level argument picks the level type, and the G and R cells become bases
		// coloured green and red.
		Assert.Equal(Color.green, Program.Lookup("Game/Tile0_4/Base").renderer.material.color);
		Assert.Equal(Color.red, Program.Lookup("Game/Tile1_4/Base").renderer.material.color);
		Assert.NotNull(Program.Lookup("WhiteBalls/white3"));
		Assert.Equal("Green", p.Get<TextMesh>("GUI/GameMenu/greenName").text);
		Assert.StartsWith("Green", p.Get<TextMesh>("GUI/GameMenu/TurnLight/text").text);
		Assert.Equal("ingameMusic", p.Get<AudioSource>("Sounds").clip.name);
	}

	[Fact]
	public void ABallIsSelectedAndItsPathShown()
	{
		Play p = Play.Game("Hotseat", Play.Level(". . F . .|. . . . .|. . . . .", "green 0 0 2;green 0 1 1;red 2 0 1;white 2 4 1;green 0 2 1"));
		// Ball names carry the unit's 1-based place in the list, so unit 5 is green5, and here it
		// is put into Fortress mode.
		Combat.Model.GetUnit(5).Mode = MonsterBallUnitMode.Fortress;
		MouseCursor cursor = p.Get<MouseCursor>("ContextSensitiveMouseCursor");
		Grid grid = BallsGameView.Instance.grid;
		// Clicking a red ball, a white ball or the Fortress-mode green ball must leave no tile
		// selected.
		foreach (string ball in new[] { "RedBalls/red3", "WhiteBalls/white4", "GreenBalls/green5" })
		{
			p.Run("click " + ball, "wait 0.2");
			Assert.DoesNotContain(grid.Tiles.Cast<GridTile>(), t => t.StateGroupName == "selection");
		}
		p.Run("click GreenBalls/green1", "wait 0.2");
		// Expected reach is the ball's own tile, id 1, plus each tile whose path has 1 to 4 steps,
		// and an empty path or one of 5 steps is left out.
		int reach = Combat.Model.Grid.Tiles.Count(t => t.Id == 1 || MBActionHelper.FindPath(Combat.Model.GetUnit(1), t).Count is > 0 and <= 4);
		Assert.Equal(reach, grid.Tiles.Cast<GridTile>().Count(t => t.StateGroupName == "selection"));
		// Hovering a free tile, red3's tile and green2's tile gives the Move, Attack and Merge
		// cursors, and the move lays out four PathLine objects.
		p.Run("hover Game/Tile1_2", "wait 0.2");
		Assert.Equal(MouseCursor.MouseState.Move, cursor.State);
		Assert.Equal(4, GameObject.all.Count(g => g.name == "PathLine" && g.activeInHierarchy));
		p.Run("hover Game/Tile2_0", "wait 0.2");
		Assert.Equal(MouseCursor.MouseState.Attack, cursor.State);
		p.Run("hover Game/Tile0_1", "wait 0.2");
		Assert.Equal(MouseCursor.MouseState.Merge, cursor.State);
		foreach (string deselect in new[] { "rightclick", "key Escape", "clickat 1000 700" })
		{
			p.Run("click GreenBalls/green1", "wait 0.2", deselect, "wait 0.2");
			Assert.DoesNotContain(grid.Tiles.Cast<GridTile>(), t => t.StateGroupName == "selection");
		}
	}

	[Fact]
	public void ActionsPlayThroughTheirEvents()
	{
		// Each entry is a board, a unit list, then steps: a green ball's name and a target tile,
		// or next for the next-turn button.
		string[][] games =
		{
			new[] { Board, "green 0 0 3;red 0 2 1;red 2 4 1", "green1 Tile0_2" },
			new[] { Board, "green 0 0 1;red 0 2 2;green 2 0 1;red 2 4 1", "green1 Tile0_2" },
			new[] { Board, "green 0 0 2;red 0 2 2;green 2 0 1;red 2 4 1", "green1 Tile0_2" },
			new[] { Board, "green 0 0 3;green 0 2 2;red 2 4 1", "green1 Tile0_2" },
			new[] { Board, "green 0 0 1;green 0 2 2;red 2 4 1", "green1 Tile0_2" },
			new[] { ". B . . .|. . . . .|. . . . .", "green 0 0 2;red 2 4 1;red 2 3 1", "green1 Tile0_1", "next", "green1 Tile2_3" },
		};
		// Each tile code is put at Tile0_2, which green1 then enters, so every special tile, and a
		// secret one (?B), is entered once.
		string[] tiles = { "F", "S", "C", "D", "K", "E", "T", "P", "?B" };
		foreach (string[] game in games.Concat(tiles.Select(t => new[] { ". . " + t + " . .|. . . . .|. . . . .", "green 0 0 3;red 1 3 1;red 2 4 2", "green1 Tile0_2" })))
		{
			Play p = Play.Game("Hotseat", Play.Level(game[0], game[1]));
			foreach (string action in game.Skip(2))
			{
				string[] a = action.Split(' ');
				// A step clicks the ball or the next-turn button, then the tile, or only waits for
				// next, and 8 seconds let every event finish before the comparison.
				p.Run(a[0] == "next" ? "click GUI/GameMenu/NextTurnButton" : "click GreenBalls/" + a[0], "wait 0.3");
				p.Run(a.Length > 1 ? "click Game/" + a[1] : "wait 0.1", "wait 8");
				ScreenMatchesModel();
			}
			// Actions other than NextTurnAction must equal steps other than next, so the game that
			// lists next expects 2.
			Assert.Equal(game.Skip(2).Count(a => a != "next"), Combat.ActionResolver.History.Cast<object>().Count(a => !(a is NextTurnAction)));
			Assert.DoesNotContain("ERROR", p.Log.ToString());
			Assert.DoesNotContain("Error in coroutine", p.Log.ToString());
			Assert.DoesNotContain("Illegal", p.Log.ToString());
		}
	}

	static int SecondsLeft(Play p)
	{
		// The turn light's second space-separated word must be a whole number, as 27 in "Green
		// 27".
		return int.Parse(p.Get<TextMesh>("GUI/GameMenu/TurnLight/text").text.Split(' ')[1]);
	}

	[Fact]
	public void TheNextTurnButtonAndTheTimerPassTheTurn()
	{
		Play p = Play.Game("Hotseat", Play.Level(Board, "green 0 0 1;red 2 4 1"));
		int left = SecondsLeft(p);
		// Two clicks 0.6 seconds apart pass the turn only once, so red holds it, and the timer has
		// counted down meanwhile.
		p.Run("click GUI/GameMenu/NextTurnButton", "wait 0.6", "click GUI/GameMenu/NextTurnButton", "wait 2");
		Assert.Equal("red", Combat.TurnController.GetCurrentPlayer().Tag);
		Assert.True(SecondsLeft(p) < left);
		p.Run("click GUI/GameMenu/NextTurnButton", "wait 1");
		Assert.Equal("green", Combat.TurnController.GetCurrentPlayer().Tag);

		// With a 3-second limit the turn runs out without input and ends as a NextTurnAction of
		// player 1, and the static limit is set back to 30 before the asserts so a failure cannot
		// leave it at 3.
		GameController.TurnLimitTime = 3;
		Play.Game("SinglePlayer", Play.Level(Board, "green 0 0 1;red 2 4 1")).Run("wait 3");
		GameController.TurnLimitTime = 30;
		Assert.IsType<NextTurnAction>(Combat.ActionResolver.History[0]);
		Assert.Equal(1, ((BaseAction)Combat.ActionResolver.History[0]).PlayerId);
	}

	[Fact]
	public void InSinglePlayerTheTurnPassesWhenNoMoveIsLeftAndTheComputerPlaysRed()
	{
		Play p = Play.Game("SinglePlayer", Play.Level(Board, "green 0 0 1;red 2 4 1;red 2 2 1"));
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_1", "wait 15");
		BaseAction[] history = Combat.ActionResolver.History.Cast<BaseAction>().ToArray();
		// Green's one ball moves and, with no move left, its turn ends, and then the computer
		// moves both red balls and passes back.
		Assert.Equal(new[] { "MoveAction 1", "NextTurnAction 1", "MoveAction 2", "MoveAction 2", "NextTurnAction 2" }, history.Select(a => a.GetType().Name + " " + a.PlayerId));
		Assert.Equal("green", Combat.TurnController.GetCurrentPlayer().Tag);
		Assert.Equal(3, GameController.AI.Statistics.DecisionsCount);
		ScreenMatchesModel();
	}

	[Fact]
	public void KillingTheLastBallOrTakingTheBaseEndsTheGame()
	{
		string[][] games =
		{
			new[] { Board, "green 0 0 2;red 0 2 1", "Annihilation", "The winner is ..." },
			new[] { Board, "green 0 0 2;red 0 2 2", "Annihilation", "Draw ..." },
			new[] { ". . R . .|. . . . .|. . . . .", "green 0 0 2;red 2 2 2", "BaseCapturing", "The winner is ..." },
		};
		foreach (string[] game in games)
		{
			Play p = Play.Game("Hotseat", Play.Level(game[0], game[1], game[2]));
			p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_2", "wait 0.3");
			// Right after the deciding attack the game runs at half speed with a WinCamera, and 8
			// seconds later normal speed and the game-over screen return.
			Assert.Equal(0.5f, Time.timeScale);
			Assert.True(GameObject.Find("WinCamera") != null);
			p.Run("wait 8");
			Assert.Equal(1, Time.timeScale);
			Assert.Equal(GUIScreens.GameOverMenu, GUIController.Instance.CurrentScreen);
			Assert.Equal(game[3], p.Get<TextMesh>("GUI/winText").text);
		}
	}

	[Fact]
	public void TheEndGameButtonAsksBeforeLeaving()
	{
		Play p = Play.Game("Hotseat", Play.Level(Board, "green 0 0 2;red 0 4 1"));
		MBModel game = Combat.Model;
		p.Run("click GUI/MainMenu/PlayButton", "wait 0.5");
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		p.Run("click GUI/GameMenu/EndGameButton", "wait 0.5");
		Assert.Equal(GUIScreens.ExitMenu, GUIController.Instance.CurrentScreen);
		p.Run("click GUI/ExitMenu/NoButton", "wait 0.5");
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		// Answering No must keep the very same model, not start a new one.
		Assert.Same(game, Combat.Model);
		p.Run("click GUI/GameMenu/EndGameButton", "wait 0.5", "click GUI/ExitMenu/YesButton", "wait 0.5");
		Assert.Equal(GUIScreens.MainMenu, GUIController.Instance.CurrentScreen);
		Assert.Null(Program.Lookup("Game/Tile0_0"));
		Assert.Null(Program.Lookup("GreenBalls"));
	}

	[Fact]
	public void TheStateMachineFollowsOnlyItsTransitions()
	{
		FiniteStateMachine machine = new FiniteStateMachine();
		string changes = "";
		// States are logged as ints, ReadyForInput as 0 and WaitingForResults as 1.
		machine.onStateChange += (from, to) => changes += from + ">" + to + " ";
		machine.AddState(GameStates.ReadyForInput);
		machine.AddState(GameStates.WaitingForResults);
		machine.AddStateTransition(GameStates.ReadyForInput, GameStates.WaitingForResults, GameTransitions.ActionSent);
		machine.AddStateTransition(GameStates.WaitingForResults, GameStates.ReadyForInput, GameTransitions.ActionRefused);
		machine.SetCurrentState(GameStates.ReadyForInput);
		// ActionRefused has no transition from ReadyForInput and the second ActionSent none from
		// WaitingForResults, so both are ignored and only two changes are logged.
		machine.ApplyTransition(GameTransitions.ActionRefused);
		machine.ApplyTransition(GameTransitions.ActionSent);
		machine.ApplyTransition(GameTransitions.ActionSent);
		Assert.Equal((int)GameStates.WaitingForResults, machine.GetCurrentState());
		machine.ApplyTransition(GameTransitions.ActionRefused);
		Assert.Equal("0>1 1>0 ", changes);
	}
}
