// A plain stand-in of the Unity engine: only what the game, the example's scene and its frame loop
// use. There is no renderer, sound device or physics engine: a rigidbody moves by its velocity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	public string name;
	internal virtual bool Alive => true;
	public static implicit operator bool (Object o) => o != null && o.Alive;

	public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
	{
		// Clones get no Awake call here, unlike Unity's Instantiate, which calls Awake on the
		// active behaviours it creates.
		GameObject clone = ((GameObject)original).Clone (null);
		clone.name += "(Clone)";
		clone.transform.position = position;
		clone.transform.rotation = rotation;
		return clone;
	}

	/// <summary>
	/// Takes effect at once, so finds skip the object straight away, unlike Unity, which destroys
	/// at the end of the frame. A component passed here fails the cast, where Unity would remove
	/// just that component.
	/// </summary>
	public static void Destroy (Object o) => ((GameObject)o).destroyed = true;
}

public class GameObject : Object
{
	internal static readonly List<GameObject> all = new ();
	public string tag = "Untagged";
	// False for a prefab: neither it nor its children are in the scene until instantiated.
	public bool inScene = true;
	internal bool destroyed;
	bool active = true;
	public readonly Transform transform;
	readonly List<Component> components = new ();

	public GameObject (string name, params Type[] components)
	{
		this.name = name;
		transform = new Transform { gameObject = this };
		all.Add (this);
		foreach (Type type in components)
			AddComponent (type);
	}

	GameObject Parent => transform.parent?.gameObject;
	internal override bool Alive => !destroyed && (Parent == null || Parent.Alive);
	public bool activeSelf => active;
	public bool activeInHierarchy => active && (Parent == null || Parent.activeInHierarchy);
	public void SetActive (bool value) => active = value;
	public T AddComponent<T> () where T : Component => (T)AddComponent (typeof (T));

	public Component AddComponent (Type type)
	{
		Component component = (Component)Activator.CreateInstance (type);
		component.gameObject = this;
		components.Add (component);
		(component as MonoBehaviour)?.Send ("Awake");
		return component;
	}

	public T GetComponent<T> () where T : Component => components.OfType<T> ().FirstOrDefault ();
	internal List<T> Components<T> () => components.OfType<T> ().ToList ();

	public void SendMessage (string methodName, object value)
	{
		foreach (MonoBehaviour behaviour in Components<MonoBehaviour> ())
			behaviour.Send (methodName, value);
	}

	internal GameObject Clone (Transform parent)
	{
		GameObject clone = new (name) { tag = tag, active = active };
		clone.transform.parent = parent;
		clone.transform.localPosition = transform.localPosition;
		foreach (Component component in components) {
			Component copy = component.Copy ();
			copy.gameObject = clone;
			clone.components.Add (copy);
		}
		foreach (Transform child in transform.children.ToList ())
			child.gameObject.Clone (clone.transform);
		return clone;
	}

	internal static List<GameObject> Seen => all.Where (g => g.Alive && g.transform.root.gameObject.inScene && g.activeInHierarchy).ToList ();
	public static GameObject Find (string name) => Seen.Find (g => g.name == name);
	public static GameObject FindGameObjectWithTag (string tag) => Seen.Find (g => g.tag == tag);
	public static GameObject[] FindGameObjectsWithTag (string tag) => Seen.FindAll (g => g.tag == tag).ToArray ();
}

public class Transform
{
	public GameObject gameObject;
	Transform up;
	internal readonly List<Transform> children = new ();
	public Vector3 localPosition;
	public Quaternion rotation;

	/// <summary>
	/// World position is the parent's position plus the local offset, and the parent's rotation
	/// plays no part, unlike Unity.
	/// </summary>
	public Vector3 position {
		get => up == null ? localPosition : up.position + localPosition;
		set => localPosition = up == null ? value : value - up.position;
	}

	// Keeps the world position, as Unity does.
	public Transform parent {
		get => up;
		set {
			Vector3 world = position;
			up?.children.Remove (this);
			up = value;
			value?.children.Add (this);
			position = world;
		}
	}

	public Transform root => up == null ? this : up.root;
}

public class Component : Object
{
	public GameObject gameObject;
	public Transform transform => gameObject.transform;
	public Rigidbody rigidbody => GetComponent<Rigidbody> ();
	public T GetComponent<T> () where T : Component => gameObject.GetComponent<T> ();
	internal override bool Alive => gameObject;
	internal Component Copy () => (Component)MemberwiseClone ();
}

public class MonoBehaviour : Component
{
	internal bool started;
	public void StartCoroutine (IEnumerator routine) => Engine.Run (this, routine, null);
	public void StartCoroutine (string methodName) => Engine.Run (this, (IEnumerator)Method (methodName).Invoke (this, null), methodName);
	public void StopCoroutine (string methodName) => Engine.routines.RemoveAll (r => r.owner == this && r.name == methodName);
	MethodInfo Method (string name) => GetType ().GetMethod (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

	// A message such as Start, Update or OnTriggerEnter, when this behaviour has it.
	internal void Send (string message, object value = null)
	{
		MethodInfo method = Method (message);
		method?.Invoke (this, method.GetParameters ().Length == 0 ? null : new[] { value });
	}
}

// The host's side: it clears the scene and runs frames.
public static class Engine
{
	internal record Routine (MonoBehaviour owner, IEnumerator steps, string name)
	{
		public float wait;
	}

	internal static readonly List<Routine> routines = new ();

	internal static void Run (MonoBehaviour owner, IEnumerator steps, string name)
	{
		Routine routine = new (owner, steps, name);
		routines.Add (routine);
		Step (routine);
	}

	static void Step (Routine routine)
	{
		bool more = false;
		try {
			more = routine.steps.MoveNext ();
		} catch (Exception e) {
			Console.WriteLine ("error: " + e.Message);
		}
		if (!more)
			routines.Remove (routine);
		else
			routine.wait = routine.steps.Current is WaitForSeconds w ? w.seconds : 0;
	}

	// Start and Update, the coroutines that waited before the frame, then the rigidbodies move.
	public static void Frame (float seconds)
	{
		Time.deltaTime = seconds * Time.timeScale;
		List<Routine> waiting = routines.ToList ();
		foreach (MonoBehaviour behaviour in Seen<MonoBehaviour> ()) {
			if (!behaviour || !behaviour.gameObject.activeInHierarchy)
				continue;
			if (!behaviour.started)
				behaviour.Send ("Start");
			behaviour.started = true;
			behaviour.Send ("Update");
		}
		foreach (Routine routine in waiting) {
			// A coroutine stops only when its owner is destroyed; unlike Unity, deactivating the
			// object does not stop it.
			if (!routine.owner)
				routines.Remove (routine);
			else if (routines.Contains (routine) && (routine.wait -= Time.deltaTime) <= 0)
				Step (routine);
		}
		foreach (Rigidbody body in Seen<Rigidbody> ()) {
			body.transform.position += body.velocity * Time.deltaTime;
			body.transform.rotation = new (body.transform.rotation.eulerAngles + body.angularVelocity * Time.deltaTime);
		}
		Input.tap = false;
		Input.down.Clear ();
		Input.up.Clear ();
	}

	static List<T> Seen<T> () => GameObject.Seen.SelectMany (g => g.Components<T> ()).ToList ();

	// An empty scene, time scale and sound at 1, the prefs read again at their next use.
	public static void Clear ()
	{
		GameObject.all.Clear ();
		routines.Clear ();
		Resources.assets.Clear ();
		PlayerPrefs.prefs = null;
		Time.timeScale = 1;
		AudioListener.volume = 1;
	}
}

public class WaitForSeconds
{
	public readonly float seconds;
	public WaitForSeconds (float seconds) => this.seconds = seconds;
}

public class WaitForEndOfFrame { }

public class SerializeField : Attribute { }

public static class Time
{
	public static float deltaTime, timeScale = 1;
}

public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, R, Escape }

// The host sets what the next frame answers.
public static class Input
{
	public static bool tap;
	public static readonly HashSet<KeyCode> down = new (), up = new ();
	/// <summary>
	/// The button argument is ignored: a tap answers for every button.
	/// </summary>
	public static bool GetMouseButtonDown (int button) => tap;
	public static bool GetKeyDown (KeyCode key) => down.Contains (key);
	public static bool GetKeyUp (KeyCode key) => up.Contains (key);
}

// Read from the file at path at first use and written to it by Save; with no path, memory only.
public static class PlayerPrefs
{
	public static string path;
	internal static Dictionary<string, string> prefs;
	static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

	static Dictionary<string, string> Prefs => prefs ??= path != null && File.Exists (path)
		? File.ReadLines (path).Where (l => l.Contains ('=')).Select (l => l.Split ('=', 2)).ToDictionary (p => p[0], p => p[1])
		: new ();

	static T Get<T> (string key, T defaultValue) where T : IParsable<T> => Prefs.TryGetValue (key, out string s) && T.TryParse (s, invariant, out T value) ? value : defaultValue;
	public static bool HasKey (string key) => Prefs.ContainsKey (key);
	public static int GetInt (string key, int defaultValue = 0) => Get (key, defaultValue);
	public static float GetFloat (string key, float defaultValue = 0) => Get (key, defaultValue);
	public static string GetString (string key, string defaultValue = "") => Get (key, defaultValue);
	public static void SetInt (string key, int value) => Prefs[key] = value.ToString (invariant);
	public static void SetFloat (string key, float value) => Prefs[key] = value.ToString (invariant);
	public static void SetString (string key, string value) => Prefs[key] = value;
	public static void DeleteKey (string key) => Prefs.Remove (key);

	public static void Save ()
	{
		if (path != null)
			File.WriteAllLines (path, Prefs.Select (p => p.Key + "=" + p.Value));
	}
}

public static class Resources
{
	public static readonly Dictionary<string, Object> assets = new ();
	public static Object Load (string path) => assets.GetValueOrDefault (path);
}

public class Camera : Component
{
	public float nearClipPlane = 0.3f;
	public static Camera main => GameObject.FindGameObjectWithTag ("MainCamera")?.GetComponent<Camera> ();
}

public class Rigidbody : Component
{
	public float mass = 1;
	public Vector3 velocity, angularVelocity;
	// A force acts as over a physics step of 0.02 s; angular velocity is in degrees a second.
	public void AddForce (Vector3 force) => velocity += force * (0.02f / mass);
	public void AddTorque (Vector3 torque) => angularVelocity += torque * (0.02f / mass);
}

public class Collider : Component { }

public class AudioClip : Object { }

public class AudioSource : Component
{
	public float volume = 1;
	public void PlayOneShot (AudioClip clip) => Console.WriteLine ("plays " + clip.name);
}

public static class AudioListener
{
	public static float volume = 1;
}

public class Texture : Object { }

public class Texture2D : Texture { }

public static class Shader
{
	public static void WarmupAllShaders () { }
}

public static class Application
{
	public static void OpenURL (string url) => Console.WriteLine ("opens " + url);
}

public record struct Color (float r, float g, float b, float a)
{
	public static Color white => new (1, 1, 1, 1);
	public static Color gray => new (0.5f, 0.5f, 0.5f, 1);
}

public record struct Vector3 (float x, float y, float z)
{
	public static Vector3 zero => new (0, 0, 0);
	public static Vector3 up => new (0, 1, 0);
	public static Vector3 right => new (1, 0, 0);
	public static Vector3 forward => new (0, 0, 1);
	public static Vector3 operator + (Vector3 a, Vector3 b) => new (a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator - (Vector3 a, Vector3 b) => new (a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator * (Vector3 a, float d) => new (a.x * d, a.y * d, a.z * d);
	public override string ToString () => string.Format (CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

// Held as Euler angles: nothing here composes rotations.
public record struct Quaternion (Vector3 eulerAngles)
{
	public static Quaternion identity => default;
	public static Quaternion Euler (float x, float y, float z) => new (new Vector3 (x, y, z));
}
