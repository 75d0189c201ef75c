/*
 * Runs the pattern control screen for the connected lights. On start it sets the label texts
 * through _, writes the default channel, pattern index 2 and brightness 100 into the LightsManager
 * singleton, calls setPattern and sends the current power state. It also fills the timer fields
 * from StoreData. Later actions such as picking a pattern, changing the channel, releasing the
 * slider or flipping the power toggle each change a LightsManager field and then call setPattern
 * or sendCommands for each connected address. The timer popup shares currentText, so
 * openHoursPicker or openMinutesPicker must run before choosePickerOption. setTimers sends the
 * clock and both timer windows to each device and stores the values in StoreData.
 */
using UnityEngine;
using UnityEngine.UI;
using All2D;
using System.Collections.Generic;
using System;
using System.Threading;
using UnityEngine.Events;

public class Device : All2DView {
    
	public string address = string.Empty;
    public Text labelOnOff;
	public Text labelWhite;
	public Text labelMulticolor;
	
	public Text labelTimer;
	public Text labelTimer1;
	public Text labelTimer2;
	public Text labelCancelTimer;
	public Text labelSaveTimer;
	
	public Text labelPattern1;
	public Text labelPattern2;
	public Text labelPattern3;
	public Text labelPattern4;
	public Text labelPattern5;
	public Text labelPattern6;
	public Text labelPattern7;
	public Text labelPattern8;
	public Text labelDimmer;
	
	private bool setUpFinished;
	private int onHour, onMinute;
	private int offHour, offMinute;
	public List<string> DeviceList;

	private int cont;
	public int chosenPattern;
	public Text brightnessPercentage;
	public Slider sliderPercentage;
	public int ledChannel, patternType;
	public GameObject dimmerContainer;
	public GameObject lightsOnButton, lightsOffButton, multicolorButton, whitecolorButton;
	public Toggle onOffToggle;
	public Animator applyButton;


	public Transform patternsContainer;
	public Transform roulette;

	/// <summary>
	/// Text field the open hour or minute picker writes into; set by openHoursPicker and
	/// openMinutesPicker and read by choosePickerOption.
	/// </summary>
	private Text currentText;

	public GameObject hoursPicker, minutesPicker;

	//timer 1
	public Text hoursOnTimer1, minutesOnTimer1;
	public Text hoursOffTimer1, minutesOffTimer1;

	//timer 2
	public Text hoursOnTimer2, minutesOnTimer2;
	public Text hoursOffTimer2, minutesOffTimer2;

	public GameObject activeTimer1, activeTimer2;
	public GameObject timerPopup;

	public override void Start() {
		
		base.Start();

		labelOnOff.text = _("on/off");
		labelWhite.text = _("White");
		labelMulticolor.text = _("Multi color");
		labelTimer.text = _("Timer");
		labelTimer1.text = _("Timer1");
		labelTimer2.text = _("Timer2");
		labelCancelTimer.text = _("Cancel").ToUpper();
		labelSaveTimer.text = _("Save").ToUpper();
		labelDimmer.text = _("Dimmer for Steady");
		labelPattern1.text = _("Steady");
		labelPattern2.text = _("Combined flashing");
		labelPattern3.text = _("Combined fading");
		labelPattern4.text = _("Mix");
		labelPattern5.text = _("Flashing");
		labelPattern6.text = _("Fading");
		labelPattern7.text = _("Strobing");
		labelPattern8.text = _("Combined Strobing");
		
		SideMenu.Instance.viewTitle.text = _("Patterns");

		ledChannel = 1;
		patternType = 1;
		chosenPattern = 2;
		// These values are pushed to LightsManager before setPattern so the first call uses the
		// screen's defaults.
		LightsManager.Instance.selectedPattern = chosenPattern;
		LightsManager.Instance.ledChannel = ledChannel;
		LightsManager.Instance.brightness = 100;

		onHour = 0; onMinute = 0;
		offHour = 0; offMinute = 0;
		cont = 0;

		LightsManager.Instance.setPattern();
		choosePattern();

		// Sends the toggle's current state at start, so the lights match what the screen shows.
		onStatusClick ();

		GetTimerData();
	}

	private void GetTimerData() {
		// With nothing stored, the timer texts keep whatever values the scene gives them.
		if (GenericSingleton<StoreData>.Instance.PatternsTimer != null) {
			PatternsTimer  patternsTimer = GenericSingleton<StoreData>.Instance.PatternsTimer;
			// The custom format pads to at least two digits, so a whole value of 5 becomes "05",
			// which matches the two-character fields setTimers concatenates.
			hoursOnTimer1.text = patternsTimer.T1_On_Hrs.ToString("00.##");
			minutesOnTimer1.text = patternsTimer.T1_On_Mins.ToString("00.##");
			hoursOffTimer1.text = patternsTimer.T1_Off_Hrs.ToString("00.##");
			minutesOffTimer1.text = patternsTimer.T1_Off_Mins.ToString("00.##");
            
			hoursOnTimer2.text = patternsTimer.T2_On_Hrs.ToString("00.##");
			minutesOnTimer2.text = patternsTimer.T2_On_Mins.ToString("00.##");
			hoursOffTimer2.text = patternsTimer.T2_Off_Hrs.ToString("00.##");
			minutesOffTimer2.text = patternsTimer.T2_Off_Mins.ToString("00.##");
        }
	}

	// Update is called once per frame
	void Update() {

		// The dimmer container is shown only while pattern index 2 is selected, and this is
		// checked again every frame.
		if (chosenPattern == 2) {
			dimmerContainer.SetActive (true);
		} else {
			dimmerContainer.SetActive (false);
		}
	}

	private void OnApplicationPause(bool pauseStatus) 
	{
	}

	public override void OnBackAction() {


	}

	public void goBack(string previousViewTitle) {

		// The return target depends on the parent: a SearchBLEDevices parent rescans, a parent
		// named "ViewManager" rebuilds MenuView, a parent named "SearchBLEDevices" without that
		// component selects menu option 0, and any other parent clears the menu.
		if (transform.parent.GetComponent<SearchBLEDevices>() != null) {
			SideMenu.Instance.viewTitle.text = previousViewTitle;
			transform.parent.GetComponent<SearchBLEDevices> ().scanDevices ();
		} else if (transform.parent.name.Equals("ViewManager")) {
			SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
		} else if (transform.parent.name.Equals("SearchBLEDevices")) {
			SideMenu.Instance.selectedOption (0);//back to search
		} else {
			SideMenu.Instance.viewTitle.text = string.Empty;
			SideMenu.Instance.clearMenu();
		}

		Delete();
	}
	
	private void disconnectAll() {
	}
	
	private void schedule() {
	}

	public void onStatusClick() {

        Debug.LogError("TOGGLE STATUS CALLED " + onOffToggle.isOn);
		// "PW1" is sent when the toggle is on and "PW0" when it is off, to each address in
		// LightsManager.connected.
		if (onOffToggle.isOn) {
		
			foreach (string address in LightsManager.Instance.connected) {
				LightsManager.Instance.sendCommands(address, "PW1");
			}
		} else {
			foreach (string address in LightsManager.Instance.connected) {
				LightsManager.Instance.sendCommands(address, "PW0");
			}
		}
		
		
	}
	
	public void scheduleOnHour(int hour) {
		print ("schedule: "+hour);
		onHour = hour;
		schedule();
	}
	
	public void scheduleOnMinute(int minute) {
		print ("schedule: "+minute);
		// The picker supplies an index in 5-minute steps, so index 3 becomes minute 15.
		onMinute = minute * 5;
		schedule();
	}
	
	public void scheduleOffHour(int hour) {
		print ("schedule: "+hour);
		offHour = hour;
		schedule();
	}
	
	public void scheduleOffMinute(int minute) {
		print ("schedule: "+minute);
		offMinute = minute * 5;
		schedule();
	}
	
	public void manageAllDevices() {
		Debug.Log("++++++++++++++++++++ manage all devices");

		if (DeviceList.Count > 0) {
			for(int i = 0; i < DeviceList.Count; i++) {
				Debug.Log("Device: " + DeviceList[i]);
			}
		}
	}

	public void onSliderChange() {
		// Only updates the label while dragging; the brightness is applied to the lights in
		// onSliderEndDrag.
		brightnessPercentage.text = System.Math.Floor (sliderPercentage.value).ToString ();
	}
	public void onSliderEndDrag() {
		print ("dfdf");
		// Brightness is sent when the drag ends, so setPattern is not called for each slider step.
		LightsManager.Instance.brightness = sliderPercentage.value;
		LightsManager.Instance.setPattern ();
	}

	public void choosePattern() {

		// Choosing the pattern that is already active does nothing and sends nothing.
		if (LightsManager.Instance.selectedPattern == chosenPattern) {
			return;
		}

		print ("choose!");
		// Each child tagged "Pick" has its label (child 1) set to white, then the chosen child's
		// label gets the accent colour, so only the chosen one stays highlighted.
		foreach (Transform t in roulette) {
			if (t.tag.Equals ("Pick")) {
				t.GetChild (1).GetComponent<Text> ().color = Color.white;
			}

			roulette.GetChild(chosenPattern).transform.GetChild (1).GetComponent<Text> ().color = new Color (233f / 255f, 58f / 255f, 122f / 255f, 1);
		}
		LightsManager.Instance.selectedPattern = chosenPattern;
		LightsManager.Instance.setPattern ();
	}

	public void applyPattern() {
	}


	public void chooseLedChannel(int option) {
		LightsManager.Instance.ledChannel = option;


		// Option 0 shows the marker (child 1) on the multicolor button, and any other option shows
		// it on the white button.
		if (option == 0) {
			multicolorButton.transform.GetChild(1).gameObject.SetActive(true);
			whitecolorButton.transform.GetChild(1).gameObject.SetActive(false);
		} else {
			multicolorButton.transform.GetChild(1).gameObject.SetActive(false);
			whitecolorButton.transform.GetChild(1).gameObject.SetActive(true);
		}

		LightsManager.Instance.setPattern ();
	}


	//TIMER METHODS
	public void openHoursPicker(Text hours) {
		currentText = hours;
		hoursPicker.SetActive (true);
	}
	public void openMinutesPicker(Text minutes) {
		currentText = minutes;
		minutesPicker.SetActive (true);
	}
	/// <summary>
	/// Copies the text of the button's first child into currentText, so a picker must have been
	/// opened first; afterwards whichever picker is open is closed.
	/// </summary>
	public void choosePickerOption(Button option) {
		currentText.text = option.transform.GetChild (0).GetComponent<Text> ().text;

		if (minutesPicker.activeSelf) {
			minutesPicker.SetActive (false);
		}
		if (hoursPicker.activeSelf) {
			hoursPicker.SetActive (false);
		}
	}

	public void toggleActiveTimer(GameObject on) {
		if (on.activeSelf) {
			on.SetActive (false);
		} else {
			on.SetActive (true);
		}
	}

	public void setTimers() {

		foreach (string address in LightsManager.Instance.connected) {
			// The clock is read once per address, so devices handled later in the loop can get a
			// later time.
			DateTime now = DateTime.Now;

			// The result is "TM1" followed by 14 digits in year, month, day, hour, minute, second
			// order, each part zero-padded by intToLeadingZerosString.
			string timer = "TM1";

			timer += intToLeadingZerosString (now.Year, 4);
			timer += intToLeadingZerosString (now.Month, 2);
			timer += intToLeadingZerosString (now.Day, 2);
			timer += intToLeadingZerosString (now.Hour, 2);
			timer += intToLeadingZerosString (now.Minute, 2);
			timer += intToLeadingZerosString (now.Second, 2);
			LightsManager.Instance.sendCommands(address, timer);

			// "SP1" and "SP3" carry the on and off times of timers 1 and 2 as four two-character
			// fields, for example "SP1" + "07" + "30" + "22" + "00".
			timer = "SP1" + hoursOnTimer1.text + minutesOnTimer1.text + hoursOffTimer1.text + minutesOffTimer1.text;
			LightsManager.Instance.sendCommands(address, timer);

			timer = "SP3" + hoursOnTimer2.text + minutesOnTimer2.text + hoursOffTimer2.text + minutesOffTimer2.text;
			LightsManager.Instance.sendCommands(address, timer);


            // Values are written into the StoreData object inside the loop, so with no connected
            // address nothing is sent or stored, though the popup still closes.
            PatternsTimer patternsTimer;

            if (GenericSingleton<StoreData>.Instance.PatternsTimer == null)
            {
                patternsTimer = new PatternsTimer();
            }
            else
            {
                patternsTimer = GenericSingleton<StoreData>.Instance.PatternsTimer;
            }
            // Convert.ToInt32 throws FormatException if a picker text is not a whole number.
            patternsTimer.T1_On_Hrs = Convert.ToInt32(hoursOnTimer1.text);
            patternsTimer.T1_On_Mins = Convert.ToInt32(minutesOnTimer1.text);
            patternsTimer.T1_Off_Hrs = Convert.ToInt32(hoursOffTimer1.text);
            patternsTimer.T1_Off_Mins = Convert.ToInt32(minutesOffTimer1.text);
            patternsTimer.T2_On_Hrs = Convert.ToInt32(hoursOnTimer2.text);
            patternsTimer.T2_On_Mins = Convert.ToInt32(minutesOnTimer2.text);
            patternsTimer.T2_Off_Hrs = Convert.ToInt32(hoursOffTimer2.text);
            patternsTimer.T2_Off_Mins = Convert.ToInt32(minutesOffTimer2.text);
            GenericSingleton<StoreData>.Instance.PatternsTimer = patternsTimer;

            // A timer whose active marker is hidden is sent as "SP2" or "SP4" followed by eight
            // zeros, after the "SP1"/"SP3" values for that timer have already been sent.
            if (!activeTimer1.activeSelf) {
				timer = "SP200000000";
				LightsManager.Instance.sendCommands(address, timer);
			}

			if (!activeTimer2.activeSelf) {
				timer = "SP400000000";
				LightsManager.Instance.sendCommands(address, timer);
			}
		}

        timerPopup.SetActive(false);
	}

	/// <summary>
	/// Pads with leading zeros to the given width, for example 7 with width 2 gives "07"; longer
	/// numbers are not cut.
	/// </summary>
	private string intToLeadingZerosString(int number, int lengthString) {
		return number.ToString().PadLeft(lengthString, '0');
	}
}
