// Stand-in for the Unity engine (not Unity's code): the object model, the component lifecycle,
// coroutines and the transform hierarchy, as far as src/, stubs/ and the example host use them.
// EngineHost at the bottom is the host's side: scenes, frames, keys, touches and clicks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool (Object o)
		{
			return o != null && !o.destroyed;
		}

		// Only prefabs from Resources.Load are instantiated: each copy is built afresh.
		public static Object Instantiate (Object original)
		{
			EngineHost.building++;
			GameObject copy = ((Resources.Prefab)original).build ();
			EngineHost.building--;
			copy.name = original.name + "(Clone)";
			copy.Wake ();
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject> ();
		internal List<Component> components = new List<Component> ();
		bool _active = true;

		public GameObject (string name)
		{
			this.name = name;
			all.Add (this);
			Attach (new RectTransform ());
		}

		public RectTransform transform { get { return (RectTransform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _active; } }

		public bool activeInHierarchy
		{
			get { return _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive (bool value)
		{
			_active = value;
			Wake ();
		}

		public static GameObject Find (string name)
		{
			return all.FirstOrDefault (g => g.name == name && g.activeInHierarchy);
		}

		public T GetComponent<T> ()
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T[] GetComponentsInChildren<T> ()
		{
			List<T> found = new List<T> ();
			Collect (found);
			return found.ToArray ();
		}

		void Collect<T> (List<T> found)
		{
			if (!activeInHierarchy)
				return;
			found.AddRange (components.OfType<T> ());
			foreach (Transform child in transform.children)
				child.gameObject.Collect (found);
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof (T));
		}

		public Component AddComponent (Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes (typeof (RequireComponent), true))
				if (!components.Any (c => r.type.IsInstanceOfType (c)))
					AddComponent (r.type);
			Component component = Attach ((Component)Activator.CreateInstance (type));
			Wake ();
			return component;
		}

		Component Attach (Component component)
		{
			component.gameObject = this;
			components.Add (component);
			return component;
		}

		// Awake, once, for every behaviour of this subtree that is active, unless a scene or a
		// prefab is still being built.
		internal void Wake ()
		{
			if (EngineHost.building > 0 || !activeInHierarchy)
				return;
			foreach (MonoBehaviour m in components.OfType<MonoBehaviour> ().ToArray ())
			{
				if (!m.awoken)
				{
					m.awoken = true;
					m.Call ("Awake");
				}
			}
			foreach (Transform child in transform.children.ToArray ())
				child.gameObject.Wake ();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		internal void Call (string method)
		{
			MethodInfo m = GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			if (m != null)
				m.Invoke (this, null);
		}

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this };
			c.stack.Push (routine);
			Coroutine.running.Add (c);
			c.Step ();
			return c;
		}

		public void StopAllCoroutines ()
		{
			foreach (Coroutine c in Coroutine.running.Where (c => c.owner == this))
				c.stopped = true;
		}
	}

	public class Coroutine
	{
		internal static List<Coroutine> running = new List<Coroutine> ();
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator> ();
		internal bool stopped;
		float _wakeAt;
		int _frame;

		internal bool Waiting { get { return !stopped && stack.Count > 0; } }

		internal bool Ready { get { return Time.frameCount > _frame && Time.time >= _wakeAt; } }

		// Runs to the next yield: a nested IEnumerator runs at once, WaitForSeconds waits game
		// time, anything else (null, a WWW that is done) waits a frame.
		internal void Step ()
		{
			while (stack.Count > 0 && !stopped)
			{
				IEnumerator top = stack.Peek ();
				bool more = top.MoveNext ();
				if (stopped)
					return;
				if (!more)
				{
					stack.Pop ();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push (nested);
					continue;
				}
				WaitForSeconds wait = top.Current as WaitForSeconds;
				_wakeAt = wait != null ? Time.time + wait.seconds : 0;
				_frame = Time.frameCount;
				return;
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal Type type;

		public RequireComponent (Type type)
		{
			this.type = type;
		}
	}

	// No rotation enters the hierarchy maths: world = parent position + parent lossyScale * local.
	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform> ();
		Transform _parent;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation;

		public Transform parent { get { return _parent; } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + Vector3.Scale (_parent.lossyScale, localPosition); }
			set { localPosition = _parent == null ? value : Vector3.Divide (value - _parent.position, _parent.lossyScale); }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale (_parent.lossyScale, localScale); }
		}

		public void SetParent (Transform p)
		{
			SetParent (p, true);
		}

		public void SetParent (Transform p, bool worldPositionStays)
		{
			Vector3 world = position, scale = lossyScale;
			if (_parent != null)
				_parent.children.Remove (this);
			_parent = p;
			if (p != null)
				p.children.Add (this);
			if (worldPositionStays)
			{
				localScale = p == null ? scale : Vector3.Divide (scale, p.lossyScale);
				position = world;
			}
			gameObject.Wake ();
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild (int index)
		{
			return children[index];
		}

		public Transform Find (string n)
		{
			return children.FirstOrDefault (c => c.gameObject.name == n);
		}

		public Vector3 InverseTransformPoint (Vector3 p)
		{
			return Vector3.Divide (p - position, lossyScale);
		}

		public T[] GetComponentsInChildren<T> ()
		{
			return gameObject.GetComponentsInChildren<T> ();
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Rect rect;

		public void SetSizeWithCurrentAnchors (Axis axis, float size)
		{
			if (axis == Axis.Horizontal)
				rect.width = size;
			else
				rect.height = size;
		}
	}

	/// <summary>
	/// The host's side of the engine: scenes, frames, keys, touches and clicks.
	/// </summary>
	public static class EngineHost
	{
		internal static int building;
		static Dictionary<string, Action> _scenes = new Dictionary<string, Action> ();
		internal static string pendingScene;

		public static void RegisterScene (string name, Action build)
		{
			_scenes[name] = build;
		}

		// Unloads the scene (OnDestroy), builds the one registered under that name, then wakes it.
		public static void LoadScene (string name)
		{
			pendingScene = null;
			Unload ();
			building++;
			_scenes[name] ();
			building--;
			foreach (GameObject g in GameObject.all.Where (g => g.transform.parent == null).ToArray ())
				g.Wake ();
		}

		static void Unload ()
		{
			GameObject[] old = GameObject.all.ToArray ();
			GameObject.all.Clear ();
			Coroutine.running.Clear ();
			foreach (GameObject g in old)
			{
				foreach (Component c in g.components)
				{
					if (c is MonoBehaviour m && m.awoken)
						m.Call ("OnDestroy");
					c.destroyed = true;
				}
				g.destroyed = true;
			}
		}

		static IEnumerable<MonoBehaviour> Live ()
		{
			return GameObject.all.Where (g => g.activeInHierarchy).SelectMany (g => g.components.OfType<MonoBehaviour> ())
				.Where (m => m.awoken && m.enabled && !m.destroyed).ToArray ();
		}

		// One frame: Start where due, Update, then the coroutines whose wait is over; a scene
		// load asked for during the frame happens at its end.
		public static void Frame (float dt, params Touch[] touches)
		{
			Time.frameCount++;
			Time.deltaTime = dt;
			Time.time += dt;
			Input.touches = touches;
			foreach (MonoBehaviour m in Live ().Where (m => !m.started))
			{
				m.started = true;
				m.Call ("Start");
			}
			foreach (MonoBehaviour m in Live ().Where (m => m.started))
				m.Call ("Update");
			foreach (Coroutine c in Coroutine.running.ToArray ())
				if (c.Waiting && c.owner.gameObject.activeInHierarchy && c.Ready)
					c.Step ();
			Coroutine.running.RemoveAll (c => !c.Waiting || !c.owner.gameObject.activeInHierarchy);
			Input.keysDown.Clear ();
			Input.touches = new Touch[0];
			if (pendingScene != null)
				LoadScene (pendingScene);
		}

		// Frames until no Start is due, no coroutine waits and no scene load is asked for (at most
		// ten minutes of play).
		public static void Settle (float dt)
		{
			for (int i = 0; i * dt < 600 && (Coroutine.running.Count > 0 || pendingScene != null || Live ().Any (m => !m.started)); i++)
				Frame (dt);
		}

		public static void Run (float seconds, float dt)
		{
			for (float t = 0; t < seconds; t += dt)
				Frame (dt);
		}

		public static void PressKey (KeyCode key)
		{
			Input.keysDown.Add (key);
		}

		// A click reaches only a button that is interactable and active, and selects it first.
		public static bool Click (UI.Button button)
		{
			if (button == null || !button.interactable || !button.gameObject.activeInHierarchy)
				return false;
			EventSystems.EventSystem.current.currentSelectedGameObject = button.gameObject;
			button.onClick.Invoke ();
			return true;
		}

		public static void Reset ()
		{
			Unload ();
			_scenes.Clear ();
			pendingScene = null;
			Resources.prefabs.Clear ();
			PlayerPrefs.values = null;
			Time.time = 0;
			Input.keysDown.Clear ();
			EventSystems.EventSystem.current.currentSelectedGameObject = null;
		}
	}
}
