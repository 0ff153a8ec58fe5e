/*
 * Runs two player processes that share one data folder holding a single test level, drives each
 * through its standard input and waits on its standard output. Both go to network search on start.
 * The test first plays a game to a winner, then starts a second game and quits green to check that
 * red sees the player leave. The order of the Run calls matters, because each side waits on
 * effects caused by the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

public class NetworkTests
{
	// A player in its own process, driven through its standard input, against the game server stand-in.
	class Side
	{
		Process process;
		/// <summary>
		/// Output lines arrive on another thread, so every read and write of this builder takes its
		/// lock.
		/// </summary>
		StringBuilder output = new StringBuilder();

		public Side(string data, params string[] commands)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "player.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
			// Both players read the same data folder, so both offer the same level.
			info.Environment["GAME_DATA"] = data;
			process = Process.Start(info);
			process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			// Each side starts out driven through the menus to network search, and the constructor
			// returns only once "Searching" shows.
			Run("Searching", "wait 4", "click GUI/MainMenu/PlayButton", "wait 0.5", "click GUI/PlayMenu/NetworkButton", "wait 0.5", "click GUI/MapSelectMenu/LevelObjects/LevelIcon", "click GUI/MapSelectMenu/StartButton", "wait 0.5", "show GUI/SearchForOpponentMenu/statusText");
		}

		public string Output
		{
			get
			{
				lock (output)
				{
					return output.ToString();
				}
			}
		}

		// Runs the commands, then waits until the output shows the text, once more than before.
		public void Run(string text, params string[] commands)
		{
			// Splitting yields one more piece than there are occurrences, so a growing count means
			// a new one even if the text was already there.
			int seen = Output.Split(text).Length;
			foreach (string command in commands)
			{
				process.StandardInput.WriteLine(command);
			}
			// The wait lasts at most 300 polls of 100 ms, about 30 s.
			for (int i = 0; i < 300 && Output.Split(text).Length == seen; i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(Output.Split(text).Length > seen, "No \"" + text + "\" in:\n" + Output);
		}

		public void Quit()
		{
			process.StandardInput.WriteLine("quit");
			// Waits up to 5 s for the exit.
			process.WaitForExit(5000);
		}
	}

	[Fact]
	public void TwoPlayersPlayThroughTheGameServer()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
		Directory.CreateDirectory(Path.Combine(data, "Levels"));
		// Green's size-2 ball is at (0,0), and red has a size-1 ball at (0,2) and a size-2 ball at
		// (1,4).
		File.WriteAllText(Path.Combine(data, "Levels", "a.xml"), Play.Level(". . . . .|. . . . .", "green 0 0 2;red 0 2 1;red 1 4 1", name: "Aaa"));
		Side green = new Side(data);
		Side red = new Side(data);
		green.Run("text at 912 684 \"Green", "wait 2", "show GUI/GameMenu/TurnLight");
		red.Run("waiting at 512 384", "wait 2", "show GUI/GameMenu/waiting");
		// Red clicks its ball during green's turn, and the next assert checks that no selection
		// was logged.
		red.Run("redName at 512 384 \"Red\"", "wait 2", "click RedBalls/red3", "wait 0.5", "show GUI/GameMenu");
		Assert.DoesNotContain("selectBall", red.Output);
		// Green's ball attacks Tile0_2, which holds red's size-1 ball. Red's process must then log
		// the same AttackEvent.
		green.Run("green1 at 472 464", "click GreenBalls/green1", "wait 0.2", "click Game/Tile0_2", "wait 3", "show GreenBalls");
		red.Run("green1 at 472 464", "wait 3", "show GreenBalls");
		Assert.Contains("Processing event MonsterBallModel.AttackEvent", red.Output);
		green.Run("NextTurnEvent", "click GUI/GameMenu/NextTurnButton", "wait 2");
		// Red's size-2 ball, red3, attacks the tile green's ball took, after which both sides wait
		// for the winner line.
		red.Run("Processing event MonsterBallModel.AttackEvent", "wait 2", "click RedBalls/red3", "wait 0.2", "click Game/Tile0_2", "wait 8");
		green.Run("The winner is", "wait 8", "show GUI/winText");
		red.Run("The winner is", "wait 1", "show GUI/winText");
		green.Quit();
		red.Quit();

		green = new Side(data);
		red = new Side(data);
		green.Run("text at 912 684 \"Green", "wait 2", "show GUI/GameMenu/TurnLight");
		red.Run("redName at 512 384 \"Red\"", "wait 2", "show GUI/GameMenu");
		// Green leaves right after the second game starts, so red must report the player leaving.
		green.Quit();
		red.Run("Player left", "wait 1", "show GUI/winText");
		red.Quit();
	}
}
