// Stand-in for the engine's scene objects: GameObject, its components and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static Object Instantiate(Object original)
		{
			// Only GameObjects can be cloned in this stub, and passing a component or asset fails
			// the cast, whereas Unity's Instantiate copies any Object.
			return Engine.Clone((GameObject)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Engine.Clone((GameObject)original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		public static void Destroy(Object obj)
		{
			// Only GameObjects are queued for removal in this stub, and destroying a component or
			// asset does nothing, unlike Unity, which removes it.
			if (obj is GameObject)
			{
				Engine.pending.Add((GameObject)obj);
			}
		}
	}

	public class GameObject : Object
	{
		public static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public string tag = "Untagged";
		public int layer;
		public bool active = true;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			all.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Renderer renderer { get { return (Renderer)Get(typeof(Renderer)); } }
		public Animation animation { get { return (Animation)Get(typeof(Animation)); } }
		public AudioSource audio { get { return (AudioSource)Get(typeof(AudioSource)); } }

		// Every object can be drawn, animated and heard here: these parts are added when first asked for.
		Component Get(Type type)
		{
			// Unity's renderer, animation and audio shortcuts give null when the part is missing,
			// whereas this stub adds the part instead.
			return GetComponent(type) ?? AddComponent(type);
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform)
			{
				child.gameObject.SetActiveRecursively(state);
			}
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (!Engine.loading)
			{
				Engine.Call(c, "Awake", null);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => c.GetType().Name == type);
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c)).ToArray();
		}

		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToList())
			{
				received |= c is MonoBehaviour && Engine.Call(c, method, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.Log("SendMessage " + method + " has no receiver!");
			}
		}

		// An active object by name, by "A/B" path, or by "/A" from the root.
		public static GameObject Find(string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			return all.FirstOrDefault(g => g.activeInHierarchy && Matches(g.transform, parts, parts.Length - 1, path.StartsWith("/")));
		}

		static bool Matches(Transform t, string[] parts, int i, bool rooted)
		{
			if (t == null || t.name != parts[i])
			{
				return false;
			}
			return i == 0 ? !rooted || t.parent == null : Matches(t.parent, parts, i - 1, rooted);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public Transform transform { get { return owner.transform; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Animation animation { get { return owner.animation; } }
		public AudioSource audio { get { return owner.audio; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return owner.GetComponent(type);
		}

		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			owner.SendMessage(method, value, options);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Coroutine
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Engine.StartRoutine(this, routine);
			return new Coroutine();
		}

		public void StopAllCoroutines()
		{
			Engine.routines.ForEach(r => r.done |= r.owner == this);
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position
		{
			// World position here is the parent's position plus the local one, and Unity also
			// applies the parents' rotation and scale.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		// Setting the parent keeps the world position.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 p = position;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				position = p;
			}
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public void Rotate(Vector3 euler)
		{
			rotation = rotation * Quaternion.Euler(euler);
		}

		public void LookAt(Vector3 target)
		{
			Vector3 d = target - position;
			// Only turns about y here, toward the target's x and z, while Unity's LookAt also
			// tilts up or down toward the target.
			rotation = Quaternion.Euler(new Vector3(0, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0));
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}
}
