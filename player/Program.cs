// The host's part of the engine's player: builds the scenes, runs frames and reads the commands on standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		Scenes.Register();
		Engine.Load("intro");
		string line;
		while (!Application.quitting && (line = Console.ReadLine()) != null)
		{
			Run(line);
		}
	}

	// Runs one command, then a frame of 1/30 s.
	public static void Run(string line)
	{
		string[] a = line.Split(' ');
		GameObject target = a.Length > 1 ? Lookup(a[1]) : null;
		if (target == null && (a[0] == "click" || a[0] == "hover" || a[0] == "show"))
		{
			Console.WriteLine("No object " + a.ElementAtOrDefault(1));
			return;
		}
		if (a[0] == "click" || a[0] == "hover")
		{
			Vector3 p = ScreenPoint(target);
			if (p.x < 0 || p.x > Screen.width || p.y < 0 || p.y > Screen.height)
			{
				Console.WriteLine("Not on the screen: " + a[1]);
				return;
			}
		}
		switch (a[0])
		{
			case "wait":
				Frames((int)(float.Parse(a[1], CultureInfo.InvariantCulture) * 30));
				break;
			case "click":
				Input.mousePosition = ScreenPoint(target);
				Click(0);
				break;
			case "clickat":
				Input.mousePosition = new Vector3(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture), 0);
				Click(0);
				break;
			case "rightclick":
				Click(1);
				break;
			case "hover":
				Input.mousePosition = ScreenPoint(target);
				break;
			case "key":
				Input.Press(a[1]);
				break;
			case "show":
				Show(target.transform, "");
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("Commands: wait S, click PATH, clickat X Y, rightclick, hover PATH, key Escape|Backspace, show PATH, quit");
				return;
		}
		Frames(1);
	}

	// An object by its path from a root, shown or hidden.
	public static GameObject Lookup(string path)
	{
		string[] parts = path.Split(new[] { '/' }, 2);
		GameObject root = GameObject.all.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0]);
		Transform t = root == null || parts.Length == 1 ? root?.transform : root.transform.Find(parts[1]);
		return t == null ? null : t.gameObject;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count && !Application.quitting; i++)
		{
			Engine.Frame(1 / 30f);
		}
	}

	// Where the camera that sees the object places it on screen: the GUI camera for GUI objects.
	public static Vector3 ScreenPoint(GameObject target)
	{
		GUIController gui = GUIController.Instance;
		bool onGui = false;
		for (Transform t = target.transform; t != null; t = t.parent)
		{
			onGui |= gui != null && t == gui.transform;
		}
		return (onGui ? gui.GUICamera : Camera.main).WorldToScreenPoint(target.transform.position);
	}

	static void Click(int button)
	{
		Input.Press("down" + button);
		Engine.Frame(1 / 30f);
		Input.Press("up" + button);
	}

	// Each object with its place on the screen, as clickat takes it.
	static void Show(Transform t, string indent)
	{
		TextMesh text = t.GetComponent(typeof(TextMesh)) as TextMesh;
		Renderer renderer = t.renderer;
		Vector3 p = ScreenPoint(t.gameObject);
		Console.WriteLine(indent + t.name + (t.gameObject.active ? "" : " (hidden)") + " at " + (int)p.x + " " + (int)p.y
			+ (t.localScale.x != 1 ? " scale " + t.localScale.x.ToString(CultureInfo.InvariantCulture) : "")
			+ (renderer != null && !string.IsNullOrEmpty(renderer.material.name) ? " " + renderer.material.name : "")
			+ (text != null ? " \"" + text.text.Replace("\n", "\\n") + "\"" : ""));
		foreach (Transform child in t)
		{
			Show(child, indent + "  ");
		}
	}
}
