/*
 * Plays short games to the end and checks what follows the last action: the game-over screen and
 * its buttons, achievement popups, replays, moving on to the next level, saving before the app
 * quits and resuming on the next start, and the tutorial's hints. Each test drives a Play with
 * scripted click, wait and key commands, then reads screen objects and the static state in
 * GUIController, Combat, LevelManager and GameController. Won gives several tests the same
 * one-action game that green wins.
 */
using System.IO;
using System.Linq;
using MonsterBallModel;
using NetworkedCombatEngine;
using UnityEngine;
using Xunit;

public class EndTests
{
	/// <summary>
	/// Rows are split by '|' and cells by spaces, and tiles are named
	/// Tile&lt;row&gt;_&lt;column&gt;, as Tile0_2.
	/// </summary>
	const string Board = ". . . . .|. . . . .|. . . . .";

	/// <summary>
	/// Selects green1, sends it to Tile0_2 and waits 12 seconds for the win to play out, and the
	/// replay test shows this is one recorded action.
	/// </summary>
	static Play Won(string mode)
	{
		Play p = Play.Game(mode, Play.Level(Board, "green 0 0 2;red 0 2 1"));
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_2", "wait 12");
		return p;
	}

	[Fact]
	public void TheGameOverScreenShowsTheResultAndLeadsBack()
	{
		Play p = Won("SinglePlayer");
		GameOverScreen over = p.Get<GameOverScreen>("GUI");
		Assert.Equal(GUIScreens.GameOverMenu, GUIController.Instance.CurrentScreen);
		Assert.Equal("The winner is ...", over.winText.text);
		Assert.Equal("LEVEL: Test", over.levelText.text);
		Assert.Equal("Player Computer", over.firstText.text + " " + over.secondText.text);
		Assert.True(over.player2.localPosition.y < -1 && over.player1.localPosition.y > -0.2f);
		Assert.Equal(2, ((Rating)over.rating.GetComponent(typeof(Rating))).stars.Count(s => s.active));
		// Each achievement's mesh name minus its first four characters is compared, so this win
		// must show Warrior, then Winner.
		Assert.Equal(new[] { "Warrior", "Winner" }, over.controller.objects.Select(o => ((MeshFilter)o.GetComponent(typeof(MeshFilter))).mesh.name.Substring(4)));
		Assert.True(over.playNextButton.active && over.replayButton.active);
		p.Run("click GUI/BackButton", "wait 0.5", "click GUI/DemoPopupMenu/BackButton", "wait 0.5");
		Assert.Equal(GUIScreens.MainMenu, GUIController.Instance.CurrentScreen);
		// The same win in Hotseat must hide the play-next button that SinglePlayer shows.
		p = Won("Hotseat");
		Assert.False(p.Get<GameOverScreen>("GUI").playNextButton.active);
	}

	[Fact]
	public void AchievementsPopUpAndTheGameOverScreenWaitsForThem()
	{
		Play p = Play.Game("Hotseat", Play.Level(Board, "green 0 0 1;green 0 1 1;red 0 3 1"));
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_1", "wait 1.5");
		Assert.True(p.Shown("GUI/GameMenu/Popup"));
		Assert.Equal("Merger 1", p.Get<TextMesh>("GUI/GameMenu/popupText").text);
		p.Run("wait 2", "click GreenBalls/green2", "wait 0.2", "click Game/Tile0_3", "wait 5");
		Assert.Equal("Winner 1", p.Get<TextMesh>("GUI/GameMenu/popupText").text);
		// While the Winner popup is up the screen stays the game menu, and the game-over screen
		// comes only two seconds later.
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		p.Run("wait 2");
		Assert.Equal(GUIScreens.GameOverMenu, GUIController.Instance.CurrentScreen);
	}

	[Fact]
	public void AReplayPlaysTheGameAgainWithoutInput()
	{
		Play p = Won("Hotseat");
		p.Run("click GUI/ReplayButton", "wait 0.5");
		Assert.True(Combat.ReplayMode && BallsGameView.Instance.InputDisabled);
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		// The history is empty right after the replay starts, and 12 seconds later it again holds
		// the one action Won made, with no click given.
		Assert.Empty(Combat.ActionResolver.History);
		p.Run("wait 12");
		Assert.Single(Combat.ActionResolver.History);
		Assert.Equal(GUIScreens.GameOverMenu, GUIController.Instance.CurrentScreen);
		Assert.Equal("green", GameOverScreen.winPlayer.Tag);
	}

	[Fact]
	public void PlayNextStartsTheNextLevel()
	{
		Play p = Won("SinglePlayer");
		// The index wraps past the last level: with 5 levels and Test at 4, next is (4 + 1) % 5 =
		// 0.
		int next = (LevelManager.Instance.GetLevelId("Test") + 1) % LevelManager.Instance.Count;
		p.Run("click GUI/PlayNextButton", "wait 1");
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		Assert.Equal(next, LevelManager.Instance.ActiveIndex);
		Assert.Equal(CombatState.Game, Combat.State);
	}

	[Fact]
	public void APhoneCallSavesTheGameAndTheNextStartResumesIt()
	{
		Play p = Play.Game("Hotseat", Play.Level(". F ?B . .|. . . . .|. . . . .", "green 0 0 1;green 1 2 1;green 1 4 1;red 2 4 1"));
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_1", "wait 4", "click GreenBalls/green2", "wait 0.2", "click Game/Tile0_2", "wait 4");
		Assert.Contains("MoveAction", File.ReadAllText(Path.Combine(Application.persistentDataPath, "save.xml")));
		p.Run("key Backspace");
		Assert.True(Application.quitting);

		p = new Play("game", true);
		Assert.True(GameController.gameLoaded);
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		// Tile ids count from 1 along row 0, so unit 1 sent to Tile0_1 is on tile 2 and unit 2
		// sent to Tile0_2 is on tile 3.
		Assert.Equal(new[] { 2, 3 }, new[] { 1, 2 }.Select(id => Combat.Model.GetUnit(id).TileId));
		Assert.Equal("Activate", Program.Lookup("Game/Tile0_1/Fortress").animation.clip);
		Assert.NotNull(Program.Lookup("Game/Tile0_2/Bazooka"));
		p.Run("click GreenBalls/green3", "wait 0.2", "click Game/Tile1_3", "wait 4");
		// History[2] is the third action, so the resumed history continues after the two saved
		// moves rather than restarting.
		Assert.Equal(3, ((BaseAction)Combat.ActionResolver.History[2]).UnitId);
	}

	[Fact]
	public void TheTutorialShowsAHintAfterEachActionAndSkipsRed()
	{
		Play p = new Play();
		p.Run("click GUI/MainMenu/PlayButton", "wait 0.5", "click GUI/PlayMenu/TutorialButton", "wait 1");
		TextMesh hint = p.Get<TextMesh>("GUI/GameMenu/hintText");
		Assert.Equal(PlayerMode.Tutorial, GameController.Mode);
		Assert.StartsWith("Click your green ball", hint.text);
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile0_2", "wait 3");
		Assert.StartsWith("Click the next-turn button", hint.text);
		p.Run("click GUI/GameMenu/NextTurnButton", "wait 3");
		// After one next-turn click the turn is green's again, so red never plays in the tutorial.
		Assert.Equal("green", Combat.TurnController.GetCurrentPlayer().Tag);
		Assert.StartsWith("Attack a smaller red ball", hint.text);
		Assert.StartsWith("Green", p.Get<TextMesh>("GUI/GameMenu/TurnLight/text").text);
		p.Run("click GreenBalls/green1", "wait 0.2", "click Game/Tile2_3", "wait 12");
		Assert.Equal(GUIScreens.GameOverMenu, GUIController.Instance.CurrentScreen);
	}
}
