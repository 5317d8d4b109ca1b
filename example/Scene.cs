// The engine's part: the game's scene as its scene file would hold it (blank placeholders for the
// art), the frame loop and the player's input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Static scene state shared by the example and the tests. Build fills Menu, AdButtons and the
/// private lists, and Status and Run read them, so Build must run first. Each Build replaces what
/// the previous one made.
/// </summary>
public static class Scene
{
	/// <summary>
	/// This is the unscaled length of one frame. Engine.Frame multiplies it by Time.timeScale, so a
	/// frame at time scale 0 moves no game time.
	/// </summary>
	public const float FrameSeconds = 1f / 30;
	public static MenuManager Menu;
	public static UIButton[] AdButtons;
	static readonly List<GameObject> screens = new List<GameObject> ();
	static readonly List<UILabel> labels = new List<UILabel> ();
	static MoreGamesButton[] stores;

	static GameObject Child (string name, GameObject parent, bool active = true)
	{
		GameObject child = new GameObject (name);
		child.transform.parent = parent.transform;
		child.SetActive (active);
		return child;
	}

	static GameObject Screen (string name, GameObject parent, bool active = false)
	{
		GameObject screen = Child (name, parent, active);
		screens.Add (screen);
		return screen;
	}

	static UILabel Label (string name, GameObject parent)
	{
		UILabel label = Child (name, parent).AddComponent<UILabel> ();
		labels.Add (label);
		return label;
	}

	/// <summary>
	/// Sets a non-public MenuManager field on Menu by reflection. Menu must already be assigned,
	/// and a name with no such field makes GetField return null, so the call throws.
	/// </summary>
	static void Wire (string field, object value) => typeof (MenuManager).GetField (field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (Menu, value);

	// Loads the scene into an empty engine and runs its first frame.
	public static void Build ()
	{
		Engine.Clear ();
		screens.Clear ();
		labels.Clear ();
		// Adding CameraController here runs its Awake at once, which sets
		// CameraController.Instance. The MainCamera tag is what Camera.main looks up.
		GameObject camera = new GameObject ("Main Camera", typeof (Camera), typeof (CameraController), typeof (CameraShake), typeof (AudioSource)) { tag = "MainCamera" };
		GameObject ui = new GameObject ("UI Root");
		// MenuManager's Awake, if it has one, runs in this call before any field below is wired.
		// Its Start waits for the frame at the end of Build.
		MenuManager m = Menu = Child ("MenuManager", ui).AddComponent<MenuManager> ();

		m._MainMenu = Screen ("MainMenu", ui, true);
		m._LevelSelect = Screen ("LevelSelect", ui);
		// Five pages sit under LevelSelect, and only the one whose index equals the menu's
		// LevelPage starts active.
		m._LevelPages = Enumerable.Range (0, 5).Select (i => Screen ("LevelPage" + i, m._LevelSelect, i == m.LevelPage)).ToArray ();
		m._LoadScreen = Screen ("LoadScreen", ui);
		m._PausedScreen = Screen ("PausedScreen", ui);
		m._WinScreen = Screen ("WinScreen", ui);
		m._CrashedScreen = Screen ("CrashedScreen", ui);
		m._GameScreen1 = Screen ("GameScreen1", ui);
		m._GameScreen2 = Screen ("GameScreen2", ui);
		// These are children of CrashedScreen, so they show only while it is active as well as
		// themselves.
		m._TapToContinue = Screen ("TapToContinue", m._CrashedScreen);
		Wire ("_skipButton", Screen ("SkipButton", m._CrashedScreen));

		m._LoadingLabel = Label ("Loading Label", m._LoadScreen);
		m._LevelLabel = Label ("Level Label", m._LoadScreen);
		m._TimeLabel = Label ("Time Label", m._GameScreen1);
		m._AirTimerLabel = Label ("AirTimer Label", m._GameScreen1);
		m._WinLabel = Label ("Win Label", m._WinScreen);
		m._Overlay = Child ("Overlay", ui).AddComponent<TweenAlpha> ();
		m._SoundButton = Child ("Sound Button", ui).AddComponent<UIButton> ();

		m._CameraShake = camera.GetComponent<CameraShake> ();
		m._SFXSource = camera.GetComponent<AudioSource> ();
		// GetComponent returns the first AudioSource, taken for effects above, so this second one
		// is reachable only through the field. It starts silent.
		m._MusicAudioSource = camera.AddComponent<AudioSource> ();
		m._MusicAudioSource.volume = 0;
		m._CountDownClip = new AudioClip { name = "CountDown" };
		m._CrashedClip = new AudioClip { name = "Crashed" };
		m._WinClip = new AudioClip { name = "Win" };

		AdButtons = Enumerable.Range (0, 2).Select (i => Child ("InHouseAd" + i, m._MainMenu).AddComponent<UIButton> ()).ToArray ();
		Wire ("_inHouseButtons", AdButtons);
		Wire ("_inHouseAds", AdButtons.Select (b => b.gameObject.AddComponent<UITexture> ()).ToArray ());
		// One button per Platforms value, named after it; the store command finds it by that name.
		stores = Enum.GetValues<MoreGamesButton.Platforms> ().Select (p => {
			MoreGamesButton store = Child (p + " Button", m._MainMenu).AddComponent<MoreGamesButton> ();
			store.Platform = p;
			return store;
		}).ToArray ();

		// These are prefabs: inScene false keeps them and their children out of finds, frames and
		// Status until a clone is made.
		GameObject explosion = new GameObject ("Explosion") { inScene = false };
		GameObject bike = new GameObject ("Motorcycle", typeof (Rigidbody), typeof (Collider), typeof (Motorcycle_Controller)) { inScene = false, tag = "Player" };
		bike.GetComponent<Rigidbody> ().mass = 100;
		m._MotorCyclePrefab = bike;
		// Ten levels are stored under Industrial/Level1 to Industrial/Level10. Each has its start
		// at (0, 1, 0), a mine at (20, 0, 0) holding the explosion prefab, and its checkpoint at
		// (100, 0, 0).
		for (int n = 1; n <= 10; n++) {
			GameObject level = new GameObject ("Level" + n) { inScene = false, tag = "Level" };
			Child ("StartPosition", level).transform.position = new Vector3 (0, 1, 0);
			Child ("CameraSpline", level).AddComponent<Spline> ();
			Child ("CheckPoint", level).transform.position = new Vector3 (100, 0, 0);
			GameObject mine = Child ("Mine", level);
			mine.transform.position = new Vector3 (20, 0, 0);
			mine.AddComponent<Collider> ();
			mine.AddComponent<MineController> ()._Explosion = explosion;
			Resources.assets["Industrial/Level" + n] = level;
		}
		Engine.Frame (FrameSeconds);
	}

	// What a player would see: the screens and labels shown, time scale, sound and the bike.
	public static string Status ()
	{
		string shown = string.Join (" ", screens.Where (s => s.activeInHierarchy).Select (s => s.name));
		string texts = string.Concat (labels.Where (l => l.gameObject.activeInHierarchy && l.text != string.Empty).Select (l => " | " + l.text));
		string line = string.Format (CultureInfo.InvariantCulture, "[{0}]{1} | time scale {2:0.##} | sound {3} {4}", shown, texts, Time.timeScale,
			AudioListener.volume, Menu._SoundButton.defaultColor == Color.gray ? "gray" : "white");
		// Only an instantiated bike is found, since the prefab is not in the scene.
		GameObject bike = GameObject.FindGameObjectWithTag ("Player");
		if (bike)
			line += string.Format (CultureInfo.InvariantCulture, " | bike at {0} moving {1} tilted {2:0}", bike.transform.position,
				bike.GetComponent<Rigidbody> ().velocity, bike.transform.rotation.eulerAngles.z);
		return line;
	}

	static void Frame (Action input)
	{
		// Input is set before the frame and cleared at its end, so a tap or key event lasts
		// exactly one frame.
		input ();
		Engine.Frame (FrameSeconds);
	}

	// Runs one command and answers with what the player sees then.
	public static string Run (string command)
	{
		string[] words = command.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return Status ();
		// A missing word, an unknown key name, an out-of-range ad index or a failing method all
		// end here as "cannot:" with the error message.
		try {
			switch (words[0]) {
			case "tap":
				Frame (() => Input.tap = true);
				break;
			case "press":
				Frame (() => Input.down.Add (Enum.Parse<KeyCode> (words[1])));
				break;
			case "release":
				Frame (() => Input.up.Add (Enum.Parse<KeyCode> (words[1])));
				break;
			case "wait":
				// Runs whole frames with no input while time is left. For example, "wait 0.1"
				// gives three frames, and the 0.001 margin keeps float rounding from adding a
				// fourth.
				for (float t = float.Parse (words[1], CultureInfo.InvariantCulture); t > 0.001f; t -= FrameSeconds)
					Engine.Frame (FrameSeconds);
				break;
			case "store":
				stores.Single (s => s.Platform.ToString () == words[1]).OpenStore ();
				break;
			case "ad":
				EventDelegate.Execute (AdButtons[int.Parse (words[1])].onClick);
				break;
			case "mine":
				GameObject.Find ("Mine").SendMessage ("OnTriggerEnter", GameObject.FindGameObjectWithTag ("Player").GetComponent<Collider> ());
				break;
			default:
				// Any other word names a public instance method declared on MenuManager itself. A
				// Texture2D parameter gets a new blank texture; other parameters take the next
				// words converted with the invariant culture, then their defaults. So
				// "LoadNextLevel true" passes true, and extra words are dropped.
				MethodInfo method = typeof (MenuManager).GetMethod (words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (method == null)
					return "not a command: " + command;
				Queue<string> given = new Queue<string> (words.Skip (1));
				method.Invoke (Menu, method.GetParameters ().Select (p => p.ParameterType == typeof (Texture2D) ? new Texture2D ()
					: given.Count > 0 ? Convert.ChangeType (given.Dequeue (), p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray ());
				break;
			}
		} catch (Exception e) {
			return "cannot: " + (e.InnerException ?? e).Message;
		}
		return Status ();
	}
}
