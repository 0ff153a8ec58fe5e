using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A scene of the player, driven by the player's own commands, with what it logs.
public class Play
{
	public StringWriter Log = new StringWriter();

	public Play(string scene = "game", bool keepData = false)
	{
		Console.SetOut(Log);
		if (!keepData)
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
		}
		Application.quitting = false;
		Time.timeScale = 1;
		Scenes.Register();
		Engine.Load(scene);
		Run("wait 1");
	}

	// A level of rows of tile codes ("|" between rows) and units "owner row col size" (";" between units).
	public static string Level(string rows, string units, string mode = "Annihilation", string name = "Test")
	{
		string xml = "<level name='" + name + "' description='A test level.' rating='2' date='2026-01-02' mode='" + mode + "'>";
		xml += string.Concat(rows.Split('|').Select(r => "<row>" + r + "</row>"));
		foreach (string[] u in units.Split(';').Select(u => u.Split(' ')))
		{
			xml += "<unit owner='" + u[0] + "' row='" + u[1] + "' col='" + u[2] + "' size='" + u[3] + "'/>";
		}
		return xml + "</level>";
	}

	// A game of the level in that mode, started through the menus, with the level as a user's level.
	public static Play Game(string mode, string level)
	{
		Play p = new Play();
		string folder = Path.Combine(Application.persistentDataPath, "Levels");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "test.xml"), level);
		p.Run("click GUI/MainMenu/PlayButton", "wait 0.5", "click GUI/PlayMenu/" + mode + "Button", "wait 0.5");
		p.Click(p.Get<MapSelectScreen>("GUI/MapSelectMenu").controller.objects.First(o => ((LevelIcon)o.GetComponent(typeof(LevelIcon))).nameText.text == "Test"));
		p.Run("click GUI/MapSelectMenu/StartButton", "wait 1");
		return p;
	}

	public void Run(params string[] commands)
	{
		foreach (string command in commands)
		{
			Program.Run(command);
		}
	}

	public void Click(GameObject target)
	{
		Vector3 p = Program.ScreenPoint(target);
		Run("clickat " + p.x + " " + p.y);
	}

	public T Get<T>(string path) where T : Component
	{
		return (T)Program.Lookup(path).GetComponent(typeof(T));
	}

	public bool Shown(string path)
	{
		return Program.Lookup(path).activeInHierarchy;
	}
}
