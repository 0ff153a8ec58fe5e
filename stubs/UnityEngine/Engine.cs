// Stand-in for the engine's player loop: scenes, frames, coroutines, time, input, logging and the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	// The host's handle on the engine: scene builders by name and the frame loop.
	public static class Engine
	{
		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		internal static List<GameObject> pending = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		internal static string level;
		internal static bool loading;
		static int frame;
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float until;
			public WWW www;
			public int frame;
			public bool done;
		}

		// Destroys every object, then builds the scene; Awake runs once all its objects exist.
		public static void Load(string scene)
		{
			level = null;
			GameObject.all.ToList().ForEach(Kill);
			routines.Clear();
			loading = true;
			Scenes[scene]();
			loading = false;
			foreach (GameObject g in GameObject.all.ToList())
			{
				g.components.ToList().ForEach(c => Call(c, "Awake", null));
			}
		}

		public static void Frame(float seconds)
		{
			frame++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += seconds;
			Each("Start");
			Each("Update");
			foreach (Routine r in routines.ToList())
			{
				if (!r.done && r.frame != frame && Time.time >= r.until && (r.www == null || r.www.isDone))
				{
					Step(r);
				}
			}
			routines.RemoveAll(r => r.done);
			Each("LateUpdate");
			Input.down.Clear();
			pending.ToList().ForEach(Kill);
			pending.Clear();
			if (level != null)
			{
				Load(level);
			}
		}

		static void Each(string method)
		{
			foreach (GameObject g in GameObject.all.ToList())
			{
				foreach (Component c in g.components.ToList())
				{
					MonoBehaviour b = c as MonoBehaviour;
					// Start runs once, before the first Update.
					if (b != null && b.enabled && g.activeInHierarchy && (method == "Start") != b.started)
					{
						b.started = true;
						Call(b, method, null);
					}
				}
			}
		}

		static void Kill(GameObject g)
		{
			foreach (Transform child in g.transform)
			{
				Kill(child.gameObject);
			}
			if (g.transform.parent != null)
			{
				g.transform.parent.children.Remove(g.transform);
			}
			g.destroyed = true;
			g.components.ForEach(c => c.destroyed = true);
			routines.ForEach(r => r.done |= r.owner.gameObject == g);
			GameObject.all.Remove(g);
		}

		// Calls a method of that name with no parameter or one; exceptions are logged, as the engine does.
		internal static bool Call(Component c, string name, object value)
		{
			string key = c.GetType().FullName + "." + name + (value == null);
			if (!methods.TryGetValue(key, out MethodInfo m))
			{
				m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1)
					.OrderBy(x => x.GetParameters().Length == (value == null ? 1 : 0)).FirstOrDefault();
				methods[key] = m;
			}
			if (m == null)
			{
				return false;
			}
			try
			{
				object result = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
				if (result is IEnumerator)
				{
					((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Exception in " + c.GetType().Name + "." + name + ": " + e);
			}
			return true;
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body };
			routines.Add(r);
			Step(r);
		}

		static void Step(Routine r)
		{
			try
			{
				r.done = !r.body.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError("Exception in coroutine of " + r.owner.GetType().Name + ": " + e);
				r.done = true;
			}
			object wait = r.done ? null : r.body.Current;
			r.until = Time.time + (wait is WaitForSeconds ? ((WaitForSeconds)wait).seconds : 0);
			r.www = wait as WWW;
			r.frame = frame;
		}

		// A deep copy: public fields are copied, references inside the copied tree point at the copies.
		internal static GameObject Clone(GameObject original)
		{
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = Copy(original, null, map);
			foreach (KeyValuePair<object, object> pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					{
						f.SetValue(pair.Value, Map(f.GetValue(pair.Key), map));
					}
				}
				if (pair.Key is Renderer)
				{
					((Renderer)pair.Value).material = new Material(((Renderer)pair.Key).material);
				}
			}
			map.Values.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, "Awake", null));
			return copy;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(original.name) { tag = original.tag, layer = original.layer, active = original.active };
			map[original] = g;
			map[original.transform] = g.transform;
			g.transform.parent = parent;
			g.transform.localPosition = parent == null ? original.transform.position : original.transform.localPosition;
			g.transform.rotation = original.transform.rotation;
			g.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components.Skip(1))
			{
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in original.transform)
			{
				Copy(child.gameObject, g.transform, map);
			}
			return g;
		}

		static object Map(object value, Dictionary<object, object> map)
		{
			Array array = value as Array;
			if (array != null && value is Object[])
			{
				array = (Array)array.Clone();
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(Map(array.GetValue(i), map), i);
				}
				return array;
			}
			return value != null && map.ContainsKey(value) ? map[value] : value;
		}
	}

	public class WaitForSeconds
	{
		public float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime;
		public static float time;
		public static float realtimeSinceStartup;
		public static float timeScale = 1;
	}

	public enum KeyCode { Backspace, Escape }

	// Set by the host for one frame: "down0"/"up0" for mouse buttons, key and button names.
	public static class Input
	{
		public static Vector3 mousePosition;
		internal static HashSet<string> down = new HashSet<string>();

		/// <summary>
		/// The host sets input here for one frame, and Frame clears it after LateUpdate. Unity
		/// reads real devices instead.
		/// </summary>
		public static void Press(string what)
		{
			down.Add(what);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return down.Contains("down" + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return down.Contains("up" + button);
		}

		public static bool GetButtonDown(string name)
		{
			return down.Contains(name);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key.ToString());
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("ERROR: " + message);
		}
	}

	public enum RuntimePlatform { LinuxEditor }

	public static class Application
	{
		public static bool isEditor = true;
		/// <summary>
		/// Both values are fixed here. Unity reports the real platform and whether the code runs in
		/// the editor.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxEditor;
		public static string persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Path.GetTempPath(), "game-data");
		public static bool quitting;

		public static void Quit()
		{
			// This only logs and sets quitting, and the process keeps running. A Unity player
			// build closes instead.
			Debug.Log("Application.Quit");
			quitting = true;
		}

		public static void LoadLevel(string name)
		{
			Engine.level = name;
		}

		public static void OpenURL(string url)
		{
			// This only logs the address. Unity opens it in the system's browser.
			Debug.Log("OpenURL: " + url);
		}
	}

	public static class Resources
	{
		public static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string name)
		{
			return assets.ContainsKey(name) ? assets[name] : null;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed at 1024 by 768. In Unity they report the actual screen or window size.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
	}

	// An HTTP GET through System.Net.Http, through the proxy that http_proxy names at the time of the request.
	// It is done before the next frame, so that a run of frames gives the same result however fast it goes.
	public class WWW
	{
		Task<string> task;

		public WWW(string url)
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy");
			bool useProxy = !string.IsNullOrEmpty(proxy);
			HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = useProxy, Proxy = useProxy ? new WebProxy(proxy) : null });
			client.Timeout = TimeSpan.FromSeconds(10);
			// The constructor blocks until the request ends, so isDone is already true when it
			// returns. Unity's WWW returns at once and completes in the background.
			task = client.GetStringAsync(url);
			((IAsyncResult)task).AsyncWaitHandle.WaitOne();
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return task.IsFaulted ? task.Exception.InnerException.Message : null; } }
		public string data { get { return task.IsCompletedSuccessfully ? task.Result : ""; } }
	}
}
