/*
 * Runs a first-run tutorial. It is made of step objects shown one at a time, and PlayerPrefs
 * records that it has been shown.
 */
using UnityEngine;
using UnityEngine.UI;
using All2D;

public class TutorialView : All2DView {
	public GameObject firstStep;
	GameObject currentShowingStep;
	public Text bluetoothText;
	public Text onOffLightsText;
	public Text changeNameText;
	public Text newLightGroupText;
	public Text editGroupText;
	public Text patternsText;
	public Text musicText;
	public Text voiceText;
	public Text inboxText;
	public Text faqText;
	public Text aboutText;
	All2DView l;
	// The tutorial shows at start only until it has been shown once.
	void Awake () {
		// An inactive object never gets Start, so the flag is not written again.
		if (PlayerPrefs.GetInt ("FirstEverOpen", 0) == 1)
			gameObject.SetActive (false);
	}
	// Use this for initialization
	void Start () {
		currentShowingStep = firstStep;
		// Texts go through _ of a separate instance; _ returns its key unchanged.
		l = new All2DView ();
		bluetoothText.text = l._ ("Turn on Bluetooth®");
		onOffLightsText.text = l._ ("Connect / Disconnect lights");
		changeNameText.text = l._ ("Change their names");
		newLightGroupText.text = l._ ("Create a new group of lights");
		editGroupText.text = l._ ("Edit groups");
		patternsText.text = l._ ("Choose patterns, change colour, brightness and setup a timer");
		musicText.text = l._ ("Make the lights flash with the rhythm of the music");
		voiceText.text = l._ ("Make the lights flash with the rhythm of ypur voice");
		inboxText.text = l._ ("Check incoming messages from iSparkle");
		faqText.text = l._ ("FAQ");
		aboutText.text = l._ ("About us");

		// Set on the first display, so the tutorial is skipped on the next launch even if closed
		// early.
		PlayerPrefs.SetInt ("FirstEverOpen", 1);
	}

	public void GoToStep(GameObject step){
		// With no current step, the given step is hidden and then shown again, ending visible.
		if (currentShowingStep == null) {
			currentShowingStep = step;
		}
		currentShowingStep.SetActive (false);
		currentShowingStep = step;
		currentShowingStep.SetActive (true);
	}
	public void CloseTutorial(){
		this.gameObject.SetActive (false);
	}
}
