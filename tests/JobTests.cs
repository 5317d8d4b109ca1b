/*
 * xUnit tests that play the example's scene through Scene.Run commands and check the returned
 * status line, the prefs and the lines printed to the console. The constructor sends Console
 * output into a per-test buffer and rebuilds the scene. PlayerPrefs.path is never set here, so the
 * prefs stay in memory. Scene, the engine, Input and PlayerPrefs are all static, so the assembly
 * attribute makes the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test loads the example's scene into an empty engine with empty prefs and plays it by commands.
public class JobTests
{
	readonly StringWriter printed = new StringWriter ();
	static MenuManager Menu => Scene.Menu;
	static GameObject Bike => GameObject.FindGameObjectWithTag ("Player");

	public JobTests ()
	{
		Console.SetOut (printed);
		Scene.Build ();
	}

	/// <summary>
	/// ToList runs every command in order before Last picks the status after the final one.
	/// </summary>
	static string Run (params string[] commands) => commands.Select (Scene.Run).ToList ().Last ();
	/// <summary>
	/// 5.6 s covers the loading plus the countdown: the test below sees the count at 2.1 s, GO at
	/// 5.1 s and play at 5.6 s.
	/// </summary>
	static string Play (int level) => Run ("tap", "LoadLevel " + level, "wait 5.6");
	int Printed (string line) => printed.ToString ().Split (Environment.NewLine).Count (l => l == line);

	/// <summary>
	/// Stores a checkpoint for the level with 42 s on its clock, which shows as 00:42:00 once the
	/// level loads.
	/// </summary>
	static void SaveCheckpoint (int level)
	{
		PlayerPrefs.SetString ("CheckPoint" + level, "CheckPoint");
		PlayerPrefs.SetFloat ("CheckPointTime" + level, 42);
	}

	// The interstitials shown by a crash after the given load.
	int CrashAfter (string load)
	{
		// The buffer is cleared after the load and its countdown, so the load's own interstitial
		// is not counted.
		Run (load, "wait 5.6");
		printed.GetStringBuilder ().Clear ();
		Run ("Crashed", "wait 3");
		return Printed ("interstitial ad");
	}

	[Fact]
	public void StartShowsTheMainMenuAndFadesTheMusicIn ()
	{
		Assert.StartsWith ("[MainMenu] |", Run ("wait 1"));
		Assert.Equal (1, PlayerPrefs.GetInt ("levelMax"));
		Assert.InRange (Menu._MusicAudioSource.volume, 0.5f, 0.55f);
	}

	[Fact]
	public void TapOpensTheLevelSelectAndMainMenuRemovesTheBike ()
	{
		Assert.StartsWith ("[LevelSelect LevelPage1] |", Run ("tap"));
		Run ("LoadLevel 1", "wait 5.6", "PausePressed");
		Assert.Equal ("[MainMenu] | time scale 1 | sound 1 white", Run ("LoadMainMenu"));
	}

	[Fact]
	public void LevelPagesTurnWithinZeroToFour ()
	{
		// Five turns from page 1 stop at page 4, which is also saved; five turns back from there
		// stop at page 0.
		Assert.StartsWith ("[LevelSelect LevelPage4] |", Run ("tap", "NextPage", "NextPage", "NextPage", "NextPage", "NextPage"));
		Assert.Equal (4, PlayerPrefs.GetInt ("LevelPage"));
		Assert.StartsWith ("[LevelSelect LevelPage0] |", Run ("LastPage", "LastPage", "LastPage", "LastPage", "LastPage"));
	}

	[Fact]
	public void LoadLevelCountsDownAndPlacesTheBikeAtTheStart ()
	{
		Assert.StartsWith ("[LoadScreen] | LOADING |", Run ("tap", "LoadLevel 3"));
		Assert.Equal (1, Printed ("interstitial ad"));
		Assert.StartsWith ("[LoadScreen] | 3 | Level 3 |", Run ("wait 2.1"));
		Assert.StartsWith ("[LoadScreen GameScreen1 GameScreen2] | GO |", Run ("wait 3"));
		Assert.StartsWith ("[GameScreen1 GameScreen2] | 00:00:", Run ("wait 0.5"));
		Assert.Equal (1, Printed ("plays CountDown"));
		Assert.Equal (new Vector3 (0, 1, 0), Bike.transform.position);
		Assert.Equal (2, Camera.main.nearClipPlane);
		Assert.Equal (GameObject.Find ("CameraSpline").GetComponent<Spline> (), CameraController.Instance._CameraSpline);
	}

	[Fact]
	public void LevelStartsAtTheSavedCheckpointWithItsClock ()
	{
		SaveCheckpoint (2);
		Assert.Contains ("| 00:42:00 |", Run ("tap", "LoadLevel 2", "wait 5.1"));
		// The checkpoint object sits at (100, 0, 0), and the bike is expected two units above it.
		Assert.Equal (new Vector3 (100, 2, 0), Bike.transform.position);
	}

	[Fact]
	public void ClockRunsAndAirTimeShowsAfterASecondOffTheGround ()
	{
		Play (1);
		Assert.Matches (@"^\[GameScreen1 GameScreen2\] \| 00:02:\d\d \| AIR TIME: 1\.\d\d S \|", Run ("wait 1", "OffGround", "wait 1.5"));
		Assert.Contains ("AIR TIME", Run ("OnGround", "wait 1.5", "OffGround", "wait 0.6"));
		Assert.DoesNotContain ("AIR TIME", Run ("OnGround", "wait 2.1"));
	}

	[Fact]
	public void ControlsDriveTheBikeOnceItsWheelsAreReleased ()
	{
		// GO comes at 5.1 s, so acceleration asked for at 2.1 s leaves the bike still, and 2.5 s
		// more frees the wheels.
		Run ("tap", "LoadLevel 1", "wait 2.1", "AccelerateStart", "wait 1");
		Assert.Equal (Vector3.zero, Bike.GetComponent<Rigidbody> ().velocity);
		Run ("AccelerateStop", "wait 2.5", "press UpArrow", "press LeftArrow", "wait 0.5");
		Assert.True (Bike.GetComponent<Rigidbody> ().velocity.x > 0);
		// Left adds positive torque about z, so the Euler z angle grows.
		Assert.True (Motorcycle_Controller.left && Bike.transform.rotation.eulerAngles.z > 0);
		Run ("release UpArrow", "release LeftArrow");
		Assert.False (Motorcycle_Controller.left || Motorcycle_Controller.leftORright || Motorcycle_Controller.accelerate);
	}

	[Fact]
	public void RestartTapKeepsTheCheckpointAndAHoldClearsItWithOneLoad ()
	{
		SaveCheckpoint (1);
		Play (1);
		// A 0.5 s hold keeps the checkpoint. A 1.1 s hold clears it and leaves only one level and
		// one bike in the scene.
		Run ("RestartButtonStart", "wait 0.5", "RestartButtonEnd", "wait 5.6");
		Assert.Equal (new Vector3 (100, 2, 0), Bike.transform.position);
		Run ("RestartButtonStart", "wait 1.1", "RestartButtonEnd", "wait 5.6");
		Assert.False (PlayerPrefs.HasKey ("CheckPoint1"));
		Assert.Single (GameObject.FindGameObjectsWithTag ("Level"));
		Assert.Single (GameObject.FindGameObjectsWithTag ("Player"));
		Assert.Equal (new Vector3 (0, 1, 0), Bike.transform.position);
		Assert.StartsWith ("[LoadScreen] | LOADING |", Run ("press R"));
	}

	[Fact]
	public void EscapePauses ()
	{
		Play (1);
		Assert.StartsWith ("[PausedScreen] | time scale 0 |", Run ("press Escape"));
	}

	[Fact]
	public void CrashShowsTheCrashScreenInSlowMotion ()
	{
		Play (1);
		Vector3 camera = Camera.main.transform.position;
		// 0.1 s into the crash, time is slowed and the shake has moved the camera. After 3 s the
		// camera is back and the tap prompt and skip button show.
		Assert.StartsWith ("[CrashedScreen] | time scale 0.", Run ("Crashed", "wait 0.1"));
		Assert.NotEqual (camera, Camera.main.transform.position);
		Assert.StartsWith ("[CrashedScreen TapToContinue SkipButton] | time scale 0.3 |", Run ("wait 3"));
		Assert.Equal (camera, Camera.main.transform.position);
		Assert.Equal (1, Printed ("plays Crashed"));
	}

	[Fact]
	public void CrashIsIgnoredWhilePausedOrAlreadyCrashed ()
	{
		Play (1);
		// A crash while paused leaves the paused screen, and a second crash on the crash screen
		// plays no second sound.
		Assert.StartsWith ("[PausedScreen] |", Run ("PausePressed", "Crashed"));
		Run ("PlayAgain", "wait 5.6", "Crashed", "wait 3");
		Assert.StartsWith ("[CrashedScreen TapToContinue SkipButton] |", Run ("Crashed"));
		Assert.Equal (1, Printed ("plays Crashed"));
	}

	[Fact]
	public void EveryThirdCrashShowsAnInterstitialCountedAgainOnTheNextLevel ()
	{
		Run ("tap");
		// Crashes are counted across the loads, including the move to level 2: the third and sixth
		// crash each show one interstitial.
		int[] ads = { CrashAfter ("LoadLevel 1"), CrashAfter ("LoadNextLevel true"), CrashAfter ("PlayAgain"), CrashAfter ("PlayAgain"), CrashAfter ("PlayAgain"), CrashAfter ("PlayAgain") };
		Assert.Equal (new[] { 0, 0, 1, 0, 0, 1 }, ads);
	}

	[Fact]
	public void FinishShowsTheTimeClearsTheCheckpointAndKeepsTheBest ()
	{
		SaveCheckpoint (1);
		Play (1);
		Assert.StartsWith ("[WinScreen] | YOUR TIME: 00:42:", Run ("Finished"));
		Assert.False (PlayerPrefs.HasKey ("CheckPoint1"));
		Assert.Equal (Menu._LevelTimer, PlayerPrefs.GetFloat ("best1"));
		Assert.Equal (1, Printed ("plays Win"));
	}

	[Fact]
	public void BestTimeIsReplacedOnlyByALowerTime ()
	{
		PlayerPrefs.SetFloat ("best1", 1);
		Play (1);
		Run ("wait 2", "Finished");
		// A stored best of 1 s beats this run, so it stays; a stored 1000 s is replaced.
		Assert.Equal (1, PlayerPrefs.GetFloat ("best1"));
		PlayerPrefs.SetFloat ("best1", 1000);
		Run ("Finished");
		Assert.Equal (Menu._LevelTimer, PlayerPrefs.GetFloat ("best1"));
	}

	[Fact]
	public void NextLevelLoadsAfterAnInterstitial ()
	{
		Play (1);
		printed.GetStringBuilder ().Clear ();
		Assert.StartsWith ("[LoadScreen] | LOADING |", Run ("Finished", "LoadNextLevel"));
		Assert.Equal (2, Printed ("interstitial ad"));
		Assert.Contains ("| Level 2 |", Run ("wait 2.1"));
	}

	[Fact]
	public void PastLevelTenTheMainMenuShows ()
	{
		Play (10);
		Assert.StartsWith ("[MainMenu] |", Run ("Finished", "LoadNextLevel"));
	}

	[Fact]
	public void SoundButtonMutesAndUnmutes ()
	{
		Assert.EndsWith ("| sound 0 gray", Run ("SoundButton"));
		Assert.EndsWith ("| sound 1 white", Run ("SoundButton"));
	}

	[Fact]
	public void StoreButtonsOpenTheirStores ()
	{
		Run ("MoreGamesButton", "AppStoreButton", "GooglePlayButton", "store GooglePlay", "store Amazon", "store iTunes", "store WebPlayer", "store WindowsPhone");
		// Three menu buttons and five store commands each open a different address.
		Assert.Equal (8, printed.ToString ().Split (Environment.NewLine).Where (l => l.StartsWith ("opens ")).Distinct ().Count ());
	}

	[Fact]
	public void InHouseAdShowsOnEachSlotAndOpensOnlyTheNewestUrl ()
	{
		// The newer load sets the address that a click on slot 1 opens, while both slots show the
		// same texture. Trimming leaves the buffer holding only that one opens line.
		Run ("InHouseAdLoaded http://ads.test/old", "InHouseAdLoaded http://ads.test/new", "ad 1");
		Texture shown = Scene.AdButtons[0].GetComponent<UITexture> ().mainTexture;
		Assert.True (shown && shown == Scene.AdButtons[1].GetComponent<UITexture> ().mainTexture);
		Assert.Equal ("opens http://ads.test/new", printed.ToString ().Trim ());
	}

	[Fact]
	public void MineThrowsTheBikeUpAndExplodesUnderIt ()
	{
		Play (1);
		GameObject mine = GameObject.Find ("Mine");
		Run ("mine");
		// A second trigger on the destroyed mine must not throw the bike again, so the upward
		// velocity stays 1.
		mine.SendMessage ("OnTriggerEnter", Bike.GetComponent<Collider> ());
		Assert.Equal (1, Bike.GetComponent<Rigidbody> ().velocity.y);
		Assert.Null (GameObject.Find ("Mine"));
		Transform explosion = GameObject.Find ("Explosion(Clone)").transform;
		Assert.Equal (Bike.transform, explosion.parent);
		// The explosion is parented to the bike and sits one unit above the mine's (20, 0, 0).
		Assert.Equal (new Vector3 (20, 1, 0), explosion.position);
	}

	[Fact]
	public void BodyWithoutRigidbodyPassesTheMine ()
	{
		Play (1);
		// A collider whose object has no Rigidbody leaves the mine in place and spawns no
		// explosion.
		GameObject.Find ("Mine").SendMessage ("OnTriggerEnter", new GameObject ("Rock", typeof (Collider)).GetComponent<Collider> ());
		Assert.NotNull (GameObject.Find ("Mine"));
		Assert.Null (GameObject.Find ("Explosion(Clone)"));
	}
}
