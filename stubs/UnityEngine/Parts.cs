// Stand-in for the engine's assets and parts: nothing is drawn or played; what would be is kept, and sound is a logged line.
using System.Linq;

namespace UnityEngine
{
	public class Mesh : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class Material : Object
	{
		public Texture2D mainTexture;
		public Color color = Color.white;

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			color = source.color;
		}
	}

	public class Texture2D : Object
	{
		Color[] pixels;
		public int width, height;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			pixels[y * width + x] = color;
		}

		public Color GetPixel(int x, int y)
		{
			return pixels[y * width + x];
		}

		public void Apply()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Renderer : Component
	{
		public Material material = new Material();
		public Bounds bounds = new Bounds();
	}

	// An axis-aligned box of that size around its object's position.
	public class Collider : Component
	{
		public bool enabled = true;
		public Vector3 size = Vector3.one;
	}

	public class Animation : Behaviour
	{
		public string clip;
		public bool isPlaying;

		public void Play(string name = null)
		{
			clip = name ?? clip;
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying;

		public void Play()
		{
			Debug.Log("Sound: play " + clip.name);
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip sound)
		{
			Debug.Log("Sound: " + sound.name);
		}
	}

	public static class GUI
	{
		public static void Box(Rect rect, string text)
		{
		}
	}

	// Orthographic, looking straight down (-y) at a fixed scale: screen x runs along world -z and screen y
	// along world x, around the camera's position, as the game's screens are laid out.
	public class Camera : Behaviour
	{
		public float nearClipPlane = 0.3f;
		public float pixelsPerUnit = 20;

		public static Camera main
		{
			get
			{
				GameObject g = GameObject.all.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy);
				return g == null ? null : (Camera)g.GetComponent(typeof(Camera));
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((c.z - p.z) * pixelsPerUnit + Screen.width / 2f, (p.x - c.x) * pixelsPerUnit + Screen.height / 2f, c.y - p.y);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (s.y - Screen.height / 2f) / pixelsPerUnit, c.y - s.z, c.z - (s.x - Screen.width / 2f) / pixelsPerUnit);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), new Vector3(0, -1, 0));
		}
	}

	public static class Physics
	{
		// The nearest enabled collider below the ray's origin, among active objects on a layer of the mask.
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask = -1)
		{
			hit = null;
			Vector3 o = ray.origin;
			foreach (GameObject g in GameObject.all)
			{
				Collider c = g.GetComponent(typeof(Collider)) as Collider;
				if (c == null || !c.enabled || (layerMask >> g.layer & 1) == 0 || !g.activeInHierarchy)
				{
					continue;
				}
				Vector3 p = g.transform.position;
				float d = o.y - p.y - c.size.y / 2;
				if (d >= 0 && d <= distance && 2 * System.Math.Abs(o.x - p.x) <= c.size.x && 2 * System.Math.Abs(o.z - p.z) <= c.size.z)
				{
					distance = d;
					hit = new RaycastHit { collider = c, point = new Vector3(o.x, o.y - d, o.z) };
				}
			}
			return hit != null;
		}
	}
}
