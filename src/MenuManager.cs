/*
 * Drives the game's screen flow and run state from one scene object: main menu, level select, a
 * level's load and countdown, play, pause, crash and win screens. Awake publishes the object as
 * the static Instance. Play starts through LoadLevel, whose coroutine swaps in the level prefab,
 * spawns the motorcycle at the start or at a saved checkpoint and runs a countdown. Update then
 * advances the level clock and air timer and maps keys onto the same handlers the on-screen
 * buttons call. Crashed and Finished end a run, PlayerPrefs carries checkpoints and best times
 * between runs, and pause and crash change Time.timeScale, which the load paths set back to 1.
 */
using UnityEngine;
using System.Collections;
using System;

public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so if more than one MenuManager wakes, the last one to do so is the one
	/// Instance refers to.
	/// </summary>
	public static MenuManager Instance;
	/// <summary>
	/// Index of the level-select page that is shown. NextPage and LastPage keep it within 0..4, and
	/// AdjustLevelSelection uses it as an index into _LevelPages.
	/// </summary>
	public int LevelPage = 1;
	private int PlayFirstTime;
	
	public GameObject[] _LevelPages;
	public GameObject _MainMenu;
	public GameObject _LevelSelect;
	public GameObject _LoadScreen;
	public GameObject _PausedScreen;
	public GameObject _WinScreen;
	public GameObject _CrashedScreen;
	public GameObject _GameScreen1, _GameScreen2;
	public GameObject _BGPanel;
	public GameObject _TapToContinue;
	public GameObject _PiratePanel;
	public int _LevelNumber;
	public GameObject _MotorCyclePrefab;
	public bool _IsOnGround = true;
	public bool _Crashed;
	public UIButton _RestartLevel;
	public UIButton _SoundButton;

	public float _LevelTimer;
	public float _AirTimer;
	/// <summary>
	/// A value of -1 means no restart hold is in progress. A value of 0 or more is the number of
	/// seconds the restart button has been held, counted in Update.
	/// </summary>
	float _RestartTimer = -1;
	public UILabel _TimeLabel, _AirTimerLabel, _LevelLabel, _MoreGamesLabel, _WinLabel;
	public TweenAlpha _Overlay;
	public UILabel _LoadingLabel;
	int _moreGamesBadgeCount = -1;
	public CameraShake _CameraShake;
	public AudioSource _SFXSource, _AmbienceSource, _MusicAudioSource;
	public AudioClip _CountDownClip, _CrashedClip, _WinClip;
	public string androidAppToken;
	public string androidAppSecret;
	public string gcmProjectNumber;
	public string iosAppToken;
	public string iosAppSecret;
	private bool _ShowVideoAd = true;
	string _WorldBestTime = string.Empty;
	[SerializeField]
	private UITexture[] _inHouseAds;
	[SerializeField]
	private UIButton[] _inHouseButtons;
	
	public void InHouseAdLoaded (Texture2D texture, string url){
		// Assumes the two arrays are the same length. Each call's click handler takes the place of
		// the one before.
		for (int i = 0; i < _inHouseAds.Length; i ++){
			_inHouseAds[i].mainTexture = texture;
			_inHouseButtons[i].onClick.Clear();
			_inHouseButtons[i].onClick.Add(new EventDelegate(() => {
				Application.OpenURL(url);
			}));
		}
	}

	void Awake ()
	{
		Instance = this;
	}
	// Use this for initialization
	void Start ()
	{
		// On first run this seeds the furthest unlocked level as level 1.
		if(!PlayerPrefs.HasKey("levelMax")){
			PlayerPrefs.SetInt("levelMax",1);
			PlayerPrefs.Save();
		}

		PlayFirstTime = PlayerPrefs.GetInt("PlayFirstTime",0);

		StartCoroutine(FadeMusic(true));
		Shader.WarmupAllShaders();
	}

	int _numberOfFails;
	[SerializeField]
	private GameObject _skipButton;
	// Update is called once per frame
	void Update ()
	{
		// A tap on the main menu opens level select and returns at once, so the restart-hold timer
		// does not advance on that frame.
		if (_MainMenu.activeSelf && Input.GetMouseButtonDown (0)) {			
			LoadLevelSelect();
			return;
		} else if (!_LoadScreen.activeSelf) {
			_LevelTimer += Time.deltaTime;
			if (_TimeLabel) {
				// Shows minutes, seconds and hundredths. For example, 75.437 s gives 1 min, 15 s
				// and 437 ms; 437/10 is 43, so the label reads "01:15:43". TimeSpan.Minutes wraps
				// at 60.
				TimeSpan t = TimeSpan.FromSeconds (_LevelTimer);
				string _timeString = string.Format ("{0:D2}:{1:D2}:{2:D2}", 
				                                    t.Minutes, 
				                                    t.Seconds, 
				                                    t.Milliseconds / 10);					
				_TimeLabel.text = _timeString;
			}
			// Airtime is counted only after the first second of the level. The label appears once
			// the bike has been airborne for more than 1 s. OffGround resets the count to 0 on
			// each takeoff.
			if (_LevelTimer > 1 && _AirTimerLabel && !_IsOnGround) {
				_AirTimer += Time.deltaTime;
				if (_AirTimer > 1) {
					_AirTimerLabel.gameObject.SetActive (true);
					_AirTimerLabel.text = "AIR TIME: " + _AirTimer.ToString ("F2") + " S";
				}
			}
			
			// These keyboard checks call the same start/stop handlers as the on-screen buttons.
			if (Input.GetKeyDown (KeyCode.UpArrow)) {
				AccelerateStart ();
			} else if (Input.GetKeyUp (KeyCode.UpArrow)) {
				AccelerateStop ();
			}
			if (Input.GetKeyDown (KeyCode.DownArrow)) {
				BrakeStart ();
			} else if (Input.GetKeyUp (KeyCode.DownArrow)) {
				BrakeStop ();
			}
			if (Input.GetKeyDown (KeyCode.LeftArrow)) {
				LeftStart ();
			} else if (Input.GetKeyUp (KeyCode.LeftArrow)) {
				LeftStop ();
			}
			if (Input.GetKeyDown (KeyCode.RightArrow)) {
				RightStart ();
			} else if (Input.GetKeyUp (KeyCode.RightArrow)) {
				RightStop ();
			}
			if (Input.GetKeyDown (KeyCode.R)) {
				Restart ();
			}
			if (Input.GetKeyDown (KeyCode.Escape)) {
				PausePressed ();
			}
		}
		// If the restart button is held past 1 s, the course restarts from its start without
		// waiting for the release. The timer is then set back to -1, which makes RestartButtonEnd
		// ignore the release.
		if (_RestartTimer >= 0) {
			_RestartTimer += Time.deltaTime;
			if (_RestartTimer > 1) {
				_RestartTimer = -1;
				RestartCourse ();
			}
		}
	}
	
	public void LoadMainMenu ()
	{
		_MainMenu.SetActive (true);
		_PausedScreen.SetActive(false);
		// Resets the fade overlay tween to its beginning. LoadLevelCoroutine later plays it from
		// there.
		_Overlay.to = 0;
		_Overlay.ResetToBeginning ();
		
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");		
		if (oldPlayer)
			Destroy(oldPlayer);
		// The time scale must be 1 before FadeMusic starts. That coroutine steps the volume by the
		// scaled Time.deltaTime, which stays 0 while the game is paused.
		Time.timeScale = 1;
		StartCoroutine (FadeMusic( true));			
	}
	
	
	public void LoadLevelSelect ()
	{
		StartCoroutine (LoadLevelSelectCoroutine ());
	}

	IEnumerator LoadLevelSelectCoroutine(){
		Time.timeScale = 1;
		StartCoroutine (FadeMusic (true));
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");
		if (oldPlayer)
			Destroy (oldPlayer);
		
		_WinScreen.SetActive (false);		
		_PausedScreen.SetActive(false);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive(false);				
		
		
		if (PlayFirstTime == 0){
			PlayerPrefs.SetInt("PlayFirstTime",1);
			_MainMenu.SetActive (false);
			_LevelSelect.SetActive (true);
		} else {
			_MainMenu.SetActive (false);
			_LevelSelect.SetActive (true);
		}
		
		yield return null;
	}
	
	public void NextPage ()
	{
		// Pages run from 0 to 4, which matches the five entries AdjustLevelSelection walks
		// through.
		if (LevelPage < 4) {
			LevelPage++;
			PlayerPrefs.SetInt ("LevelPage", LevelPage);
			AdjustLevelSelection ();
		}
	}
	
	public void LastPage ()
	{
		if (LevelPage > 0) {
			LevelPage--;
			PlayerPrefs.SetInt ("LevelPage", LevelPage);
			AdjustLevelSelection ();
		}
	}
	
	public void AdjustLevelSelection ()
	{
		// Turns on only the page at LevelPage and turns off the others. _LevelPages must hold at
		// least five entries.
		for (int i=0; i<5; i++) {
			if (i == LevelPage) {
				_LevelPages [i].SetActive (true);
			} else {
				_LevelPages [i].SetActive (false);
			}
		}
	}
	
	public void Restart ()
	{
		AdmobAd.Instance().Init("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
		AdmobAd.Instance().LoadInterstitialAd();
		AdmobAd.Instance().ShowInterstitialAd();

		LoadLevel (_LevelNumber);
	}

	public void RestartButtonStart(){
		_RestartTimer = 0;
	}

	public void RestartButtonEnd(){
		// A hold of a second or more restarts from the start of the course; a shorter tap restarts
		// from the saved checkpoint. Once Update has restarted a long hold, the release does nothing.
		if (_RestartTimer < 0) return;
		if (_RestartTimer >= 1) {
			RestartCourse();
		} else {					
			Restart();
		}
		_RestartTimer = -1;
	}
	public void RestartCourse () {

		AdmobAd.Instance().Init("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
		AdmobAd.Instance().LoadInterstitialAd();
		AdmobAd.Instance().ShowInterstitialAd();

		// Clears the stored checkpoint so that the LoadLevel call below spawns the bike at
		// StartPosition with the clock at 0.
		PlayerPrefs.DeleteKey ("CheckPoint" + _LevelNumber);
		PlayerPrefs.Save ();
		LoadLevel (_LevelNumber);
	}
	
	public void PlayAgain ()
	{
		LoadLevel (_LevelNumber);
	}
	
	public void LoadLevel (int levelNumber)
	{
		AdmobAd.Instance().Init("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
		AdmobAd.Instance().LoadInterstitialAd();
		AdmobAd.Instance().ShowInterstitialAd();

		StartCoroutine (LoadLevelCoroutine (levelNumber));
	}
	
	IEnumerator LoadLevelCoroutine (int levelNumber)
	{
		// Stopping by name works because Crashed starts this coroutine by its string name. This
		// stops a slow-motion crash sequence that is still running so it cannot keep changing
		// timeScale during the load.
		StopCoroutine ("CrashedCoroutine");
		Time.timeScale = 1;	
		_Overlay.to = 0;
		_Overlay.ResetToBeginning ();
		Camera.main.nearClipPlane = 2;
		_LoadingLabel.text = "LOADING";
		_LoadScreen.SetActive (true);
		
		_PausedScreen.SetActive(false);
		_LevelSelect.SetActive(false);
		_CrashedScreen.SetActive(false);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		_LevelNumber = levelNumber;
		
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");		
		if (oldPlayer)
			Destroy (oldPlayer);
		
		//unload previous map
		yield return new WaitForSeconds (1);
		GameObject[] oldLevels = GameObject.FindGameObjectsWithTag ("Level");
		foreach (GameObject old in oldLevels) {
			Destroy (old);
		}
		// The prefab is loaded from Resources under a name built from the level number. For
		// example, level 3 loads "Industrial/Level3".
		GameObject level = Resources.Load ("Industrial/Level" + levelNumber) as GameObject;
		yield return new WaitForSeconds (1);
		Instantiate (level, Vector3.zero, Quaternion.identity);
	
		//instantiate player					
		GameObject startPosition =GameObject.Find ("StartPosition");	
		GameObject player ;
		
		//Load from checkpoint
		if (PlayerPrefs.HasKey ("CheckPoint" + _LevelNumber)) {
			// The checkpoint key stores the name of a checkpoint object in the level. The bike
			// spawns 2 units above that object, and the clock resumes from the saved
			// CheckPointTime.
			GameObject checkpoint = GameObject.Find (PlayerPrefs.GetString ("CheckPoint" + _LevelNumber));
			player = Instantiate (_MotorCyclePrefab, checkpoint.transform.position+new Vector3(0,2,0), Quaternion.Euler (0, 90, 0)) as GameObject;
			_LevelTimer = PlayerPrefs.GetFloat ("CheckPointTime" + _LevelNumber);
		}			
		else{
			player = Instantiate (_MotorCyclePrefab, startPosition.transform.position, Quaternion.Euler (0, 90, 0)) as GameObject;
			_LevelTimer = 0;
		}
		
		_LevelLabel.text = "Level " + _LevelNumber;
		
		TimeSpan t = TimeSpan.FromSeconds(_LevelTimer);			
		string _timeString = string.Format("{0:D2}:{1:D2}:{2:D2}", 
		                                   t.Minutes, 
		                                   t.Seconds, 
		                                   t.Milliseconds/10);	
		_TimeLabel.text = _timeString;											   
		
		_AirTimerLabel.gameObject.SetActive(false);		

		_Crashed = false;
		// The loaded level must contain an object named "CameraSpline" that has a Spline
		// component.
		CameraController.Instance._CameraSpline = GameObject.Find ("CameraSpline").GetComponent<Spline> ();
		
		
		
		// Music fades out as the countdown starts. The labels 3, 2, 1 and GO change one second
		// apart, and the wheels are released only at GO.
		_Overlay.Play ();
		StartCoroutine (FadeMusic( false));
		_LoadingLabel.text = "3";
		yield return new WaitForEndOfFrame ();
		_SFXSource.PlayOneShot (_CountDownClip);
		yield return new WaitForSeconds (1);
		_LoadingLabel.text = "2";
		yield return new WaitForSeconds (1);
		_LoadingLabel.text = "1";
		yield return new WaitForSeconds (1);
		_LoadingLabel.text = "GO";
		player.GetComponent<Motorcycle_Controller> ().UnFreezeWheels ();
		_GameScreen1.SetActive (true);		
		_GameScreen2.SetActive (true);
		
		// The load screen stays up for another half second after GO. Hiding it is what starts the
		// level clock and the keyboard input in Update.
		yield return new WaitForSeconds (0.5f);
		_LoadScreen.SetActive (false);
	}	
	
	public void Crashed ()
	{
		// Crashes are ignored while paused. _Crashed stops repeat crash triggers from starting the
		// sequence again; LoadLevelCoroutine clears it.
		if(_PausedScreen.activeSelf) return;
		
		if (!_Crashed) {
			_Crashed = true;
			StartCoroutine ("CrashedCoroutine");
		}
	}
	
	IEnumerator CrashedCoroutine ()
	{
		_TapToContinue.SetActive (false);
		_skipButton.SetActive (false);
		
		_CameraShake.DoShake (0.1f);
		_CrashedScreen.SetActive (true);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		
		_SFXSource.PlayOneShot (_CrashedClip);
		// Slow motion starts at 0.8. The amount taken off each frame uses the scaled delta time,
		// so the slowdown gets gentler until the scale drops to 0.3 or below.
		Time.timeScale = 0.8f;
		while(Time.timeScale > 0.3f){
			Time.timeScale -= Time.deltaTime * 0.5f;
			yield return new WaitForEndOfFrame();
		}

		// The counter runs 1, 2, 0, 1, 2 and so on. Starting from 0, an interstitial shows on the
		// second crash and then on every third crash after that. LoadNextLevel sets the counter
		// back to 0.
		_numberOfFails = (_numberOfFails + 1) % 3;
		if(_numberOfFails == 2){
			AdmobAd.Instance().ShowInterstitialAd();
		}
		_TapToContinue.SetActive (true);
		_skipButton.SetActive(true);
		yield return null;
	}

	public void Finished ()
	{
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		_WinScreen.SetActive (true);		
		
		// Clearing the checkpoint means the next play of this level starts from the beginning.
		PlayerPrefs.DeleteKey ("CheckPoint" + _LevelNumber);
		PlayerPrefs.Save ();
		
		// The best time is saved only the first time the level is finished or when the new time is
		// lower.
		if(PlayerPrefs.HasKey("best"+_LevelNumber)){
			if(_LevelTimer < PlayerPrefs.GetFloat("best"+_LevelNumber)){
				PlayerPrefs.SetFloat("best"+_LevelNumber,_LevelTimer);
				PlayerPrefs.Save();
			}
		} else {
			PlayerPrefs.SetFloat("best"+_LevelNumber,_LevelTimer);
			PlayerPrefs.Save();
		}
		
		// This reuses the formatted clock text as last shown in Update, not a fresh format of
		// _LevelTimer.
		_WinLabel.text = "YOUR TIME: " + _TimeLabel.text;
		if (_WorldBestTime != string.Empty) {
			_WinLabel.text += "\nWORLD BEST: " + _WorldBestTime;
		}
		_SFXSource.PlayOneShot (_WinClip);
	}
	
	public void LoadNextLevel (bool skipped = false)
	{
		_WinScreen.SetActive (false);
		_LevelNumber++;
		// Levels go up to 10. Going past level 10 shows the main menu, and _LevelNumber is left at
		// 11. Passing skipped as true leaves out the interstitial.
		if (_LevelNumber < 11) {
			if(!skipped){				
				AdmobAd.Instance().ShowInterstitialAd();
			}
			_numberOfFails = 0;
			LoadLevel (_LevelNumber);
		} else {
			_MainMenu.SetActive (true);
		}
	}
	
	public void PausePressed (){
		_PausedScreen.SetActive(true);
		_GameScreen1.SetActive(false);
		_GameScreen2.SetActive(false);
		// A time scale of 0 freezes play. LoadLevel, LoadMainMenu and LoadLevelSelect each set it
		// back to 1.
		Time.timeScale = 0;	
	}

	public void OnGround(){
		_IsOnGround = true;
		StartCoroutine(HideAirTimer());
	}

	public void OffGround(){
		_IsOnGround = false;
		_AirTimer = 0;
	}

	/// <summary>
	/// The wait uses scaled time. The label is hidden only if the bike is still on the ground at
	/// the end of the wait, so a new jump keeps it showing.
	/// </summary>
	IEnumerator HideAirTimer(){
		yield return new WaitForSeconds(2);
		if(_IsOnGround && _AirTimerLabel)
			_AirTimerLabel.gameObject.SetActive(false);
	}

	public void MoreGamesButton ()
	{		
		Application.OpenURL ("https://play.google.com/store/apps/developer?id=Example+Studio");
	}
	
	public void AccelerateStart ()
	{				
		// These handlers only set static input flags on Motorcycle_Controller. leftORright is a
		// shared flag that both the left and the right handlers set and clear.
		Motorcycle_Controller.accelerate = true;
	}
	
	public void AccelerateStop ()
	{
		Motorcycle_Controller.accelerate = false;		
	}
	
	public void BrakeStart ()
	{
		Motorcycle_Controller.brake = true;
	}
	
	public void BrakeStop ()
	{
		Motorcycle_Controller.brake = false;
	}
	
	public void LeftStart ()
	{
		Motorcycle_Controller.left = true;
		Motorcycle_Controller.leftORright = true;
	}
	
	public void LeftStop ()
	{
		Motorcycle_Controller.left = false;
		Motorcycle_Controller.leftORright = false;
	}
	
	public void RightStart ()
	{
		Motorcycle_Controller.right = true;
		Motorcycle_Controller.leftORright = true;
	}
	
	public void RightStop ()
	{
		Motorcycle_Controller.right = false;
		Motorcycle_Controller.leftORright = false;
	}
	
	IEnumerator FadeMusic (bool fadeIn)
	{
		// The volume changes by about 1 per second of scaled time, so a fade from 0 to 0.5 takes
		// about half a second. Nothing stops an earlier fade, so fades in and out can overlap.
		if (fadeIn) {
			while (_MusicAudioSource.volume < 0.5f) {
				_MusicAudioSource.volume += Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
		} else {
			while (_MusicAudioSource.volume > 0) {
				_MusicAudioSource.volume -= Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
		}
		yield return null;
	}

	public void SoundButton(){
		// Switches the global listener volume between 0 and 1. A gray button tint marks the muted
		// state.
		if(AudioListener.volume == 1){
			AudioListener.volume = 0;
			_SoundButton.defaultColor = Color.gray;
		} else {
			AudioListener.volume = 1;
			_SoundButton.defaultColor = Color.white;
		}
	}
	
	public void AppStoreButton()
	{
		Application.OpenURL ("http://www.appstore.com/ATVIndustrial");
	}
	
	public void GooglePlayButton()
	{
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.examplestudio.quadbike3d");
	}
}
