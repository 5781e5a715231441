// Stand-in for the Unity engine, which is not rebuilt: only the members that the game's scripts
// call, the device values that the host sets, and the frame loop (Engine) that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace AOT
{
	/// <summary>
	/// Engine.Call finds component methods by reflection: it invokes the first instance method,
	/// public or not, whose name and parameter count match. Both the frame callbacks and
	/// SendMessage go through it.
	/// </summary>
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute (Type type)
		{
		}
	}
}

namespace UnityEngine
{
	public class Object
	{
		internal bool keptOnLoad;

		public static void DontDestroyOnLoad (Object target)
		{
			target.keptOnLoad = true;
		}

		public static void Destroy (Object obj)
		{
			var go = obj as GameObject;
			// Destruction is immediate here and calls OnDestroy at once, and only GameObjects are
			// handled; Unity defers destruction to the end of the frame and can also destroy a
			// single component.
			if (go != null && Engine.objects.Remove (go)) {
				foreach (var c in go.components)
					Engine.Call (c, "OnDestroy");
			}
		}
	}

	public class GameObject : Object
	{
		public string name;
		public Transform transform = new Transform ();
		internal List<MonoBehaviour> components = new List<MonoBehaviour> ();

		public GameObject (string name)
		{
			this.name = name;
			Engine.objects.Add (this);
		}

		public T AddComponent<T> () where T : MonoBehaviour, new()
		{
			// Awake is not called here, unlike Unity, where AddComponent runs Awake at once; in
			// this stub it waits for the next Frame.
			var component = new T ();
			component.gameObject = this;
			components.Add (component);
			return component;
		}

		public T GetComponent<T> () where T : MonoBehaviour
		{
			foreach (var c in components)
				if (c is T)
					return (T)c;
			return null;
		}

		public void SendMessage (string methodName)
		{
			Send (methodName);
		}

		public void SendMessage (string methodName, object value)
		{
			Send (methodName, value);
		}

		// Delivered to each component that has a method of that name, public or private.
		void Send (string methodName, params object[] args)
		{
			var received = false;
			foreach (var c in components.ToArray ())
				received |= Engine.Call (c, methodName, args);
			if (!received)
				Debug.LogError ("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject;
		internal bool awoken, started;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public void StartCoroutine (IEnumerator routine)
		{
			Engine.Resume (this, routine);
		}
	}

	public class Transform
	{
		public Vector3 position;
		public Vector3 localScale = new Vector3 (1, 1, 1);
	}

	public struct Vector3
	{
		public float x, y, z;

		public static Vector3 zero = new Vector3 (0, 0, 0);

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator * (float d, Vector3 a)
		{
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}

		public static bool operator == (Vector3 a, Vector3 b)
		{
			// This compares exactly, unlike Unity, whose Vector3 == also treats nearly equal
			// vectors as equal.
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator != (Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals (object other)
		{
			return other is Vector3 && this == (Vector3)other;
		}

		public override int GetHashCode ()
		{
			return x.GetHashCode () ^ y.GetHashCode () ^ z.GetHashCode ();
		}

		public override string ToString ()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}

		public static float Distance (Vector3 a, Vector3 b)
		{
			return (float)Math.Sqrt ((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
		}
	}

	public class Mathf
	{
		public static float Clamp (float value, float min, float max)
		{
			return Math.Min (Math.Max (value, min), max);
		}
	}

	// The device: the host sets these values.
	public class Screen
	{
		public static int height;
		public static float dpi;
	}

	public class Input
	{
		public static bool mousePresent;
	}

	public class AndroidJavaClass : IDisposable
	{
		// The device's static Java fields by class name, then field name.
		public static Dictionary<string, Dictionary<string, object>> device = new Dictionary<string, Dictionary<string, object>> ();
		Dictionary<string, object> fields;

		public AndroidJavaClass (string className)
		{
			if (!device.TryGetValue (className, out fields))
				throw new Exception ("java.lang.ClassNotFoundException: " + className);
		}

		public T GetStatic<T> (string fieldName)
		{
			object value;
			if (!fields.TryGetValue (fieldName, out value))
				throw new Exception ("java.lang.NoSuchFieldError: " + fieldName);
			return (T)value;
		}

		public void Dispose ()
		{
		}
	}

	public class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}

		public static void LogWarning (object message)
		{
			Console.WriteLine ("Warning: " + message);
		}

		public static void LogError (object message)
		{
			Console.WriteLine ("Error: " + message);
		}
	}

	public class WaitForSeconds
	{
		public float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	// The frame loop: Awake for each new component (after the scene has set its fields), Start
	// before its first Update, Update each frame, then coroutines, on simulated time.
	public static class Engine
	{
		static float time;
		internal static List<GameObject> objects = new List<GameObject> ();
		static List<Routine> routines = new List<Routine> ();

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float resumeAt;
		}

		public static void Run (float seconds)
		{
			for (var end = time + seconds; time < end;)
				Frame (1 / 32f);
		}

		public static void Frame (float deltaTime)
		{
			var live = new List<MonoBehaviour> ();
			foreach (var go in objects)
				live.AddRange (go.components);
			foreach (var c in live) {
				if (!c.awoken) {
					c.awoken = true;
					Call (c, "Awake");
				}
			}
			foreach (var c in live) {
				if (!c.started) {
					c.started = true;
					Call (c, "Start");
				}
			}
			foreach (var c in live)
				Call (c, "Update");
			foreach (var r in routines.ToArray ()) {
				if (r.resumeAt <= time) {
					routines.Remove (r);
					if (objects.Contains (r.owner.gameObject))
						Resume (r.owner, r.steps);
				}
			}
			time += deltaTime;
		}

		// Loads a new scene: every object not kept by DontDestroyOnLoad is destroyed.
		public static void LoadScene ()
		{
			foreach (var go in objects.ToArray ())
				if (!go.keptOnLoad)
					Object.Destroy (go);
		}

		internal static void Resume (MonoBehaviour owner, IEnumerator steps)
		{
			if (steps.MoveNext ()) {
				var wait = steps.Current as WaitForSeconds;
				routines.Add (new Routine { owner = owner, steps = steps, resumeAt = time + (wait == null ? 0 : wait.seconds) });
			}
		}

		internal static bool Call (MonoBehaviour target, string methodName, params object[] args)
		{
			foreach (var m in target.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (m.Name == methodName && m.GetParameters ().Length == args.Length) {
					m.Invoke (target, args);
					return true;
				}
			}
			return false;
		}
	}
}
