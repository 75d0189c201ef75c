/*
 * Plays a song and drives the connected lights from its loudness. Songs arrive either as a list of
 * file paths through LoadData, which loads each clip into audioSource with getSong, or as a ready
 * AudioSource through LoadDataAppMusic. Both paths set appMusic, so Update samples the clip
 * itself. While appMusic is false and ready is true, Update instead reads seek, duration and
 * amplitude from LibMusic and moves the progress slider. Either way the amplitude is mapped into a
 * drifting min/max window as 0–100 and sent to each connected light through setFadeWhite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using static LibBluetooth;
using All2D;

public class SongView : All2DView {
	public GameObject songListPrefab;
	public Text labelWhite,labelMultiColor;
	public GameObject multicolorButton,whitecolorButton;
	public GameObject playPauseButton;
	public Slider progress;
	/// <summary>
	/// Gates the LibMusic branch of Update. It is set by HandleOnReadyToPlay, endDrag and
	/// PlayPause, and cleared by pausing, by beginDrag and at each getSong load.
	/// </summary>
	private bool ready = false;
	public GameObject buttonNext, buttonPrev;
	/// <summary>
	/// Position in songs of the current track. Prev is hidden at 0 and Next at the last index,
	/// which keeps nextSong and previousSong inside the list.
	/// </summary>
	private int index;
	public Text songtitle;
	private float min = -1.0F, max;
	private List<LibMusic.Song> songs;

	public AudioSource audioSource;

	float currentUpdateTime = 0f;

	float clipLoudness;
	/// <summary>
	/// Seconds between loudness samples of the clip; Update adds Time.deltaTime to
	/// currentUpdateTime until it reaches this.
	/// </summary>
	public float updateStep = 0.1f;
	public int sampleDataLength = 1024;
	/// <summary>
	/// Refilled from the clip every updateStep; its length, sampleDataLength, is also the divisor
	/// that averages the loudness.
	/// </summary>
	float[] clipSampleData;

	/// <summary>
	/// Intensity from the previous step, used as the start brightness of the next fade so each fade
	/// continues from the last level.
	/// </summary>
	uint prevMax = 0;

	/// <summary>
	/// Channel argument of sendPattern; Start sets 1 and chooseLedChannel replaces it with the
	/// tapped option.
	/// </summary>
	int ledChannel;

	public List<AudioSource> music = new List<AudioSource>();

	/// <summary>
	/// Lower edge of the adaptive amplitude window; starting at -1 puts the first readings above
	/// it, and each step pulls it toward the reading.
	/// </summary>
	private float minAmplitude = -1;
	/// <summary>
	/// Smallest allowed window width, keeping the intensity division away from zero.
	/// </summary>
	private float minDistance = 0.001f;

	float maxAmplitude = 0;
	/// <summary>
	/// True once audio plays through audioSource; selects the sampling branch of Update and the
	/// AudioSource branch of PlayPause, and nothing here resets it.
	/// </summary>
	bool appMusic = false;

	#region MONO_BEHAVIOUR

	// Use this for initialization
	void Start () {
		labelWhite.text = _ ("White");
		labelMultiColor.text = _ ("Multi Color");
		ledChannel = 1;
		// OnDestroy removes these same three handlers, so the two lists must stay paired.
		LibMusic.Instance.onEnd += HandleOnEnd;
		LibMusic.Instance.onError += HandleOnError;
		LibMusic.Instance.onReadyToPlay += HandleOnReadyToPlay;
	}
	void OnApplicationPause (bool pauseStatus)
	{
		// On going to the background both players pause, ready drops so Update stops reading
		// LibMusic, and the play icon (child 0) shows so the next PlayPause tap resumes; returning
		// does nothing here.
		if (pauseStatus) {
			
			LibMusic.Instance.pause ();
			if (appMusic) audioSource.Pause ();
			ready = false;
			playPauseButton.transform.GetChild (0).gameObject.SetActive (true);
			playPauseButton.transform.GetChild (1).gameObject.SetActive (false);
		}
	}
	void  HandleOnEnd ()
	{
		print("End in handle on end " +  index);

		print ("Songs count in handle on end " + songs.Count);
		// Advances only while a later song exists; on the last one (index == Count - 1) playback
		// just stops.
		if(index < songs.Count - 1){
		nextSong ();
		}

	}
	void HandleOnError (string error)
	{
		print ("Error: " + error);
	}
	void HandleOnReadyToPlay ()
	{
		LibMusic.Instance.play ();
		playPauseButton.transform.GetChild (0).gameObject.SetActive (false);
		playPauseButton.transform.GetChild (1).gameObject.SetActive (true);
		ready = true;
	}
	#endregion

	#region SONG_PROCESSING

	/// <summary>
	/// The copy keeps later changes to the caller's list from shifting this view's indices; index
	/// must lie within songs.
	/// </summary>
	public void LoadData(List<LibMusic.Song> songs, int index){		
		this.songs = new List<LibMusic.Song> ();
		this.index = index;
		foreach (LibMusic.Song song in songs) {
			this.songs.Add (song);
		} 
		StartCoroutine (getSong (songs [index].path));
	}

	IEnumerator getSong (string url)
	{
		SideMenu.Instance.loader.SetActive (true);
		WWW www = new WWW("file://" + url);
		yield return www;
		ready = false;
		// The clip is taken before Dispose releases the request.
		audioSource.clip = www.GetAudioClip ();
		www.Dispose ();
		clipSampleData = new float[sampleDataLength];
		print ("songs List: " + songs.Count.ToString ());

		// With 3 songs: index 0 hides Prev and shows Next, 1 shows both, 2 shows Prev and hides
		// Next; with one song both stay hidden, since the show branches need Count > 1.
		if(songs.Count > 0){
			if(index < 1){
				buttonPrev.SetActive (false);
			}else if(songs.Count > 1){
				buttonPrev.SetActive (true);
			}

			if(index >= songs.Count - 1){
				buttonNext.SetActive (false);
			}else if(songs.Count > 1){
				buttonNext.SetActive (true);
			}
		}

		// Hidden on this path; only the LibMusic branch of Update moves the slider.
		progress.gameObject.SetActive (false);
		songtitle.text = "<b>" + songs[index].title + "</b>";
		audioSource.Play();

		playPauseButton.transform.GetChild (0).gameObject.SetActive (false);
		playPauseButton.transform.GetChild (1).gameObject.SetActive (true);
		appMusic = true;
		SideMenu.Instance.loader.SetActive (false);
	}

	/// <summary>
	/// Plays a caller-supplied AudioSource, so there is no list: Prev and Next are hidden, the
	/// title is the source's object name, and OnDestroy will stop this source.
	/// </summary>
	public void LoadDataAppMusic(AudioSource song){			
		ready = false;
		audioSource = song;
		clipSampleData = new float[sampleDataLength];

		buttonNext.SetActive (false);
		buttonPrev.SetActive (false);

		progress.gameObject.SetActive (false);
		songtitle.text = "<b>" + audioSource.name + "</b>";
		audioSource.Play();

		playPauseButton.transform.GetChild (0).gameObject.SetActive (false);
		playPauseButton.transform.GetChild (1).gameObject.SetActive (true);
		appMusic = true;
	}
	#endregion
	void Update () {
		if (appMusic && audioSource.isPlaying) {
			print (1);
			currentUpdateTime += Time.deltaTime;

			// The counter resets to 0 on each sample, dropping any overshoot past updateStep.
			if (currentUpdateTime >= updateStep) {
				currentUpdateTime = 0f;
				audioSource.clip.GetData (clipSampleData, audioSource.timeSamples);
				clipLoudness = 0f;
				foreach (var sample in clipSampleData) {
					clipLoudness += Mathf.Abs (sample);
				}

				// Mean absolute sample times 100, e.g. 1024 samples summing to 51.2 give 100 *
				// 51.2 / 1024 = 5.
				float __amplitude = 100f * clipLoudness / sampleDataLength;
				print ("+++++++ amplitude: " + __amplitude);
				if (__amplitude < minAmplitude)
					minAmplitude = __amplitude;
				if (__amplitude > maxAmplitude)
					maxAmplitude = __amplitude;

				// After widening, the window is forced to be at least minDistance wide, so the
				// division below is never by zero.
				if ((maxAmplitude - minAmplitude) < minDistance) minAmplitude = maxAmplitude - minDistance;
				float __amplitude_distance = (maxAmplitude - minAmplitude);
				// The reading lies inside the window, so this is 0 to 100: with min 2, max 10 and
				// amplitude 6, (6 - 2) / 8 * 100 = 50.
				float __output_unit_intensity = ((__amplitude - minAmplitude) / __amplitude_distance) * 100;

				uint nextMax = (uint)__output_unit_intensity;

				foreach (var lightID in LightsManager.Instance.connected) {
					print (audioSource);
					setFadeWhite (prevMax, nextMax, lightID);
				}


				// Narrows the window toward the reading in proportion to frame time, e.g.
				// deltaTime 0.02, min 2 and amplitude 6 raise min by 0.08.
				minAmplitude += Time.deltaTime * (__amplitude - minAmplitude) * 1.0f;
				maxAmplitude -= Time.deltaTime * (maxAmplitude - __amplitude) * 1.0f;

				prevMax = nextMax;
			}
		}





		// Runs every frame while ready, using the library's amplitude and the same window mapping
		// as above.
		if (ready && !appMusic) {
			// Progress as a percentage of duration, which endDrag converts back.
			progress.value = (LibMusic.Instance.seek * 100) / LibMusic.Instance.duration;


			float __amplitude = LibMusic.Instance.amplitude;
			if (__amplitude < minAmplitude)
				minAmplitude = __amplitude;
			if (__amplitude > maxAmplitude)
				maxAmplitude = __amplitude;

			if ((maxAmplitude - minAmplitude) < minDistance) minAmplitude = maxAmplitude - minDistance;
			float __amplitude_distance = (maxAmplitude - minAmplitude);
			float __output_unit_intensity = ((__amplitude - minAmplitude) / __amplitude_distance) * 100;

			uint nextMax = (uint)__output_unit_intensity;

			foreach (var lightID in LightsManager.Instance.connected) {
				setFadeWhite (prevMax, nextMax, lightID);
			}


			minAmplitude += Time.deltaTime * (__amplitude - minAmplitude) * 1.0f;
			maxAmplitude -= Time.deltaTime * (maxAmplitude - __amplitude) * 1.0f;

			prevMax = nextMax;
		}
	}

	/// <summary>
	/// Stops Update overwriting the slider during a drag.
	/// </summary>
	public void beginDrag(){
		ready = false;
	}

	public void endDrag(){
		// A value of 25 with duration 200 seeks to 50.
		LibMusic.Instance.seek = (progress.value * LibMusic.Instance.duration) / 100;
		ready = true;
	}

	public void setFadeWhite(uint prevBright, uint nextBright, string id){
		Peripheral device = LightsManager.Instance.lightsToWrite [id];
		// A new fade is sent only when the light has no queued commands, so readings arriving
		// while commands are pending are dropped. id must be a key of lightsToWrite.
		if (device.commands.Count == 0) {
			LightsManager.Instance.sendPattern (id, ledChannel.ToString (), "1", prevBright, 0, nextBright, 99);
			LightsManager.Instance.sendCommands(id, "PT0000000000000");
		}
	}

	public void PlayPause(){
		if (!appMusic) {
			// The toggle direction comes from whether the play icon (child 0) is showing, not from
			// the player's state.
			if (playPauseButton.transform.GetChild (0).gameObject.activeSelf) {
				LibMusic.Instance.play ();
				ready = true;
				playPauseButton.transform.GetChild (0).gameObject.SetActive (false);
				playPauseButton.transform.GetChild (1).gameObject.SetActive (true);
			} else {
				LibMusic.Instance.pause ();
				ready = false;
				playPauseButton.transform.GetChild (0).gameObject.SetActive (true);
				playPauseButton.transform.GetChild (1).gameObject.SetActive (false);
			}
		} else {
			if (playPauseButton.transform.GetChild (0).gameObject.activeSelf) {
				audioSource.Play ();

				playPauseButton.transform.GetChild (0).gameObject.SetActive (false);
				playPauseButton.transform.GetChild (1).gameObject.SetActive (true);
			} else {
				audioSource.Pause ();
				playPauseButton.transform.GetChild (0).gameObject.SetActive (true);
				playPauseButton.transform.GetChild (1).gameObject.SetActive (false);
			}
		}
	}

	public void nextSong(){
		index++;	
		if(index < songs.Count - 1){
			buttonNext.SetActive (true);
		}else if(index == songs.Count - 1){
			buttonNext.SetActive (false);
		}

		if(index >= 1){
			buttonPrev.SetActive (true);
		}else if(index == 0){
			buttonPrev.SetActive (false);
		}
		// Stops the current clip before the coroutine loads the next one; getSong sets the buttons
		// again once loaded.
		audioSource.Stop();
		StartCoroutine (getSong (songs [index].path));
	}

	public void previousSong(){
		index--;
		if(index >= 1){
			buttonPrev.SetActive (true);
		}else if(index == 0){
			buttonPrev.SetActive (false);
		}
		if(index < songs.Count - 1){
			buttonNext.SetActive (true);
		}else if(index == songs.Count - 1){
			buttonNext.SetActive (false);
		}
		audioSource.Stop ();
		StartCoroutine (getSong (songs [index].path));
	}

	void OnDestroy () {
		LibMusic.Instance.pause ();
		LibMusic.Instance.onEnd -= HandleOnEnd;
		LibMusic.Instance.onError -= HandleOnError;
		LibMusic.Instance.onReadyToPlay -= HandleOnReadyToPlay;

		if(appMusic) audioSource.Stop ();

		// Asks Unity to free assets no longer referenced.
		Resources.UnloadUnusedAssets ();
	}

	public void chooseLedChannel(int option){
		ledChannel = option;
		// Option 0 marks the multicolour button and any other value marks the white one, through
		// each button's child 1.
		if (option == 0) {
			multicolorButton.transform.GetChild (1).gameObject.SetActive (true);
			whitecolorButton.transform.GetChild (1).gameObject.SetActive (false);
		} else {
			multicolorButton.transform.GetChild (1).gameObject.SetActive (false);
			whitecolorButton.transform.GetChild (1).gameObject.SetActive (true);
		}
	}
}
