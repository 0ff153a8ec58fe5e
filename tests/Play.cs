using System;
using System.IO;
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
