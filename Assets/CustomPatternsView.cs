/*
 * Lets the user build named light patterns from lists of behaviours and keeps them as one JSON
 * string in PlayerPrefs under "Patterns". Start and savePattern both call loadPatternsList, which
 * reads that string back and rebuilds the list of PatternItem prefabs. The new-behaviour popup
 * collects lights type, pattern type, two brightness percentages and two durations, and
 * addNewBehaviour turns them into a BehaviourItem under layoutBehaviours. savePattern then reads
 * every BehaviourItem back into a Pattern, adds it to patternsList and writes the whole array to
 * PlayerPrefs again.
 */
using UnityEngine;
using UnityEngine.UI;
using All2D;
using System.Collections.Generic;
using UnityEngine.Events;

public class CustomPatternsView : All2DView {

	/// <summary>
	/// Current choices in the new-behaviour popup; -1 means nothing has been picked yet, and
	/// addNewBehaviour refuses to add an item while either value is negative.
	/// </summary>
	private int lightsType;
	private int patternType;

	private Patterns patterns;
	/// <summary>
	/// Mirrors the loaded array, so savePattern can append one pattern and write the full set back
	/// without reading PlayerPrefs again.
	/// </summary>
	private List<Pattern> patternsList;

	public Transform layoutPatterns;
	public GameObject noResults;

	public GameObject popUpNewPattern;
	public GameObject popUpNewBehaviour;
	public InputField patternName;
	public Transform layoutBehaviours;

	public Text lightsTypeLabel;
	public Text patternTypeLabel;
	public GameObject comboLightsType;
	public GameObject comboPatternType;

	public Slider sliderHightPercentage;
	public Text brightnessHightPercentage;
	public InputField hBrightnessDuration;

	public Slider sliderLowPercentage;
	public Text brightnessLowPercentage;
	public InputField LBrightnessDuration;

	/// <summary>
	/// JsonUtility only handles [Serializable] classes with public fields and cannot take a bare
	/// array as the root object, so this wrapper holds the array; saved JSON has the shape
	/// {"patterns":[{"title":...,"behaviours":[...]}]}.
	/// </summary>
	[System.Serializable]
	public class Patterns {
		public Pattern[] patterns;
	}

	[System.Serializable]
	public class Pattern {
		public string title = string.Empty;
		public Behaviour[] behaviours;
	}

	[System.Serializable]
	public class Behaviour {
		public int lightsType;
		public int patternType;
		public int hightBrightnessPercentage;
		public int hightBrightnessDuration;
		public int lowBrightnessPercentage;
		public int lowBrightnessDuration;
	}

	void Start () {

		SideMenu.Instance.viewTitle.text = "Custom Patterns";

		popUpNewBehaviour.SetActive(false);
		popUpNewPattern.SetActive(false);
		lightsType = -1;
		patternType = -1;

		loadPatternsList();
	}

	private void loadPatternsList() {
		//clean layout
		foreach (Transform t in layoutPatterns.transform) {
			if (t.GetComponent<PatternItem>() != null) {
				Destroy(t.gameObject);
			}
		}

		patterns = new Patterns();
		patternsList = new List<Pattern>();

		// PlayerPrefs.GetString returns an empty string when the key is missing, so on a first run
		// the else branch is taken.
		string save = PlayerPrefs.GetString ("Patterns");
		if (save != null && save != string.Empty) {
			patterns = JsonUtility.FromJson<Patterns> (save);
			Debug.Log ("count: " + patterns.patterns.Length);

			// One prefab is created per stored pattern, in the order they were saved.
			foreach (Pattern pattern in patterns.patterns) {

				//layout
				GameObject item = (GameObject) Instantiate(Resources.Load("Items/PatternItem"));
				item.transform.SetParent(layoutPatterns.transform, false);
				item.GetComponent<PatternItem>().title.text = pattern.title;
				patternsList.Add(pattern);

				clickHandler (item.GetComponent<Button> (), pattern);
			}
		} else {
			print ("no data saved");
		}
	}

	private void clickHandler(Button button, Pattern pattern) {
		button.onClick.AddListener(() => {
		});
	}

	public void goBack(string previousViewTitle) {

		SideMenu.Instance.viewTitle.text = string.Empty;
		SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
		Delete();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void openNewPatternPopup() {
		popUpNewPattern.SetActive(true);
		patternName.text = "New Pattern";
		cleanLayoutBehaviours ();
	}

	private void cleanLayoutBehaviours() {
		foreach (Transform t in layoutBehaviours.transform) {
			if (t.GetComponent<BehaviourItem>() != null) {
				Destroy(t.gameObject);
			}
		}
	}

	/// <summary>
	/// Resets every field of the popup so a new behaviour never inherits values from the previous
	/// one.
	/// </summary>
	public void openNewBehaviourPopup() {
		popUpNewBehaviour.SetActive(true);
		lightsType = -1;
		patternType = -1;
		lightsTypeLabel.text = "Select";
		patternTypeLabel.text = "Select";
		// Setting the sliders to 0 does not rewrite the percentage labels here; they change
		// through onSliderHightChange and onSliderLowChange.
		sliderHightPercentage.value = 0;
		sliderLowPercentage.value = 0;
		hBrightnessDuration.text = "010";
		LBrightnessDuration.text = "010";
	}

	public void onSliderHightChange() {
		// The label keeps only the whole part, for example 42.7 shows as "42", and addNewBehaviour
		// later parses this label text back into an int.
		brightnessHightPercentage.text = System.Math.Floor(sliderHightPercentage.value).ToString();
	}
	public void onSliderLowChange() {
		brightnessLowPercentage.text = System.Math.Floor(sliderLowPercentage.value).ToString();
	}
	public void toggleComboLightsType() {
		if (comboLightsType.activeSelf) {
			comboLightsType.SetActive (false);
		} else {
			comboLightsType.SetActive (true);
		}
	}
	public void toggleComboPatternType() {
		if (comboPatternType.activeSelf) {
			comboPatternType.SetActive (false);
		} else {
			comboPatternType.SetActive (true);
		}
	}
	public void selectLightsType(int value) {
		lightsType = value;
		// 0 shows "Color"; any other value shows "White".
		if (value == 0) {
			lightsTypeLabel.text = "Color";
		} else {
			lightsTypeLabel.text = "White";
		}
		comboLightsType.SetActive (false);
	}
	public void selectPatternType(int value) {
		patternType = value;
		// 1 shows "Flashing"; any other value, including 0, shows "Fading".
		if (value == 1) {
			patternTypeLabel.text = "Flashing";
		} else {
			patternTypeLabel.text = "Fading";
		}
		comboPatternType.SetActive (false);
	}
	public void addNewBehaviour() {
		// Both types must be chosen and both duration fields non-empty; text that is not a whole
		// number still reaches int.Parse below, which throws FormatException.
		if (lightsType < 0 || patternType < 0 || hBrightnessDuration.text.Equals(string.Empty) || LBrightnessDuration.text.Equals(string.Empty)) {
			Debug.Log ("fields needed");
		} else {
			GameObject item = (GameObject) Instantiate(Resources.Load("Items/BehaviourItem"));
			item.transform.SetParent(layoutBehaviours.transform, false);
			item.GetComponent<BehaviourItem>().lightsType = lightsType;
			item.GetComponent<BehaviourItem>().patternType = patternType;
			item.GetComponent<BehaviourItem>().hightBrightnessPercentage = int.Parse(brightnessHightPercentage.text);
			item.GetComponent<BehaviourItem>().lowBrightnessPercentage = int.Parse(brightnessLowPercentage.text);
			item.GetComponent<BehaviourItem>().hightBrightnessDuration = int.Parse(hBrightnessDuration.text);
			item.GetComponent<BehaviourItem>().lowBrightnessDuration = int.Parse(LBrightnessDuration.text);
			// The item is already parented, so the count includes it: the first behaviour is
			// titled "Action 1", the second "Action 2".
			item.GetComponent<BehaviourItem>().title.text = "Action " + getBehavioursCount();

			popUpNewBehaviour.SetActive (false);
		}
	}
	/// <summary>
	/// Counts only children with BehaviourItem, so other objects under layoutBehaviours are
	/// ignored.
	/// </summary>
	private int getBehavioursCount() {
		int count = 0;

		foreach (Transform t in layoutBehaviours.transform) {
			if (t.GetComponent<BehaviourItem>() != null) {
				count++;
			}
		}

		return count;
	}

	public void savePattern() {
		//create pattern
		Pattern pattern = new Pattern ();
		List<Behaviour> behaviours = new List<Behaviour> ();

		pattern.title = patternName.text;
		// Behaviours are stored in the same order as the items appear in the layout.
		foreach (Transform t in layoutBehaviours.transform) {
			if (t.GetComponent<BehaviourItem>() != null) {
				//create behaviour
				Behaviour b = new Behaviour();
				print ("+++ b to save: "	+ t.GetComponent<BehaviourItem>().lightsType + " " + t.GetComponent<BehaviourItem>().patternType);
				b.lightsType = t.GetComponent<BehaviourItem>().lightsType;
				b.patternType = t.GetComponent<BehaviourItem>().patternType;
				b.hightBrightnessPercentage = t.GetComponent<BehaviourItem>().hightBrightnessPercentage;
				b.hightBrightnessDuration = t.GetComponent<BehaviourItem>().hightBrightnessDuration;
				b.lowBrightnessPercentage = t.GetComponent<BehaviourItem>().lowBrightnessPercentage;
				b.lowBrightnessDuration = t.GetComponent<BehaviourItem>().lowBrightnessDuration;
				behaviours.Add (b);
			}
		}

		pattern.behaviours = behaviours.ToArray ();

		//save pattern
		patternsList.Add (pattern);

		// The whole list is serialized again and replaces the previous value under the same key.
		patterns.patterns = patternsList.ToArray ();
		string json = JsonUtility.ToJson (patterns);
		print ("json");
		Debug.Log (json);

		//save patterns string
		PlayerPrefs.SetString ("Patterns", json);

		//hide popup
		popUpNewPattern.SetActive(false);

		// Rebuilding from PlayerPrefs makes the visible list show what was just written.
		loadPatternsList ();
	}
}
