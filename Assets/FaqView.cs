/*
 * Fills a static FAQ screen: Start builds one long rich-text string from fixed question and answer
 * texts, each passed through _ before display, and goBack returns either to the menu view or to a
 * cleared side menu and then removes this view.
 */
using UnityEngine;
using UnityEngine.UI;
using All2D;
using UnityEngine.Events;

public class FaqView : All2DView {
	
	public Text title;
	public Text content;
	
	/// <summary>
	/// Each question is followed by a single newline and its answer, and each question-and-answer
	/// pair is separated from the next by a blank line; the text is built entirely in Start and
	/// never changes afterwards.
	/// </summary>
	private void Start () {
		title.text = _ ("FAQ");
		// The <b> tags sit inside the string given to _, so whatever _ returns for this string
		// must carry the tags itself for the question to show in bold.
		content.text = _ ("<b>On what mobile devices can I install the iSparkle™ app?</b>");
		// Assigning on the line above replaces any text set in the scene, and each later line
		// appends to it.
		content.text += "\n";
		content.text += _ ("iSparkle™ is compatible with both the iOS and Android operating systems. You can install iSparkle™ on any device running iOS v8.0 or later and any device running Android 4.3 or later.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Can I connect and control ANY light to my iSparkle™ app?</b>");
		content.text += "\n";
		content.text += _ ("The iSparkle™ app is compatible with any iSparkle™ Bluetooth® powered lightset. Normal lights without Bluetooth® capability will not appear on your device list.");
		content.text += "\n\n";
		
		content.text += _ ("<b>How many devices can I connect to iSparkle™ in total?</b>");
		content.text += "\n";
		content.text += _ ("You can add up to 7 iSparkle™ lightset devices to your iSparkle™ app.");
		content.text += "\n\n";
		
		content.text += _ ("<b>From how far can I control my iSparkle™ lightsets?</b>");
		content.text += "\n";
		content.text += _ ("The controlling device must be within approximately 15 meters (50 feet) of the receiving lightset. The distance at which you can operate the products may also be affected by walls or large objects in the path from your mobile device to your lightsets.");
		content.text += "\n\n";
		
		content.text += _ ("<b>How do I add and remove new lightsets to my iSparkle™ app?</b>");
		content.text += "\n";
		content.text += _ ("To add or remove lightsets to your iSparkle™ app, enter the “Manager” section and choose “lights.” There you can see lights connected, rename lights or add and remove lights. For more information, please see the user manual.");
		content.text += "\n\n";
		
		content.text += _ ("<b>I can't connect an iSparkle™ lightset....what should I do?</b>");
		content.text += "\n";
		content.text += _ ("Make sure Bluetooth® (and Location services for Android users) are turned ON, the lightset is turned ON and you are within range (10 meters/30 feet). Make sure you have no more than 7 lightsets connected already. If these conditions are all met, close and restart the app. If unsuccessful, turn Bluetooth® (and Location services for Android users) off and then on again on your device. You can also try disconnecting your lights from within the Manager panel and then re-connecting them. If still unsuccessful, turn off all connected lightsets, re-start the lightsets and restart the iSparkle™ app, then reconnect your lights.");
		content.text += "\n\n";
		
		content.text += _ ("<b>What is the purpose of “groups?”</b>");
		content.text += "\n";
		content.text += _ ("Groups are customized collections of lightsets that you choose to control together as a set. With the groups function, you can control the mode, on/off timing and other functions within a single group. Try creating competing effects between different groups.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Why can’t I click the “multicolor” button in “Patterns” mode?</b>");
		content.text += "\n";
		content.text += _ ("First, check to see if the lightset your have selected is in fact a multi-color light, as this function will not work with mono-color devices. If you are adjusting a group, check to make sure the group does not contain any mono-color lightsets. If this is not the problem, try restarting the app.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Why do I not see my iSparkle™ lightset in my device list?</b>");
		content.text += "\n";
		content.text += _ ("If you do not see an iSparkle™ lightset on your device list, make sure that the lightset is plugged in and working normally, and that your mobile device is operating normally with Bluetooth® turned ON.   If the lightset device was added previously but does not appear as a connected device, you may also consider deleting and re-adding all devices.  If necessary, restart the lightset and then restart the app.");
		content.text += "\n\n";
		
		// Unlike the other questions, the bold tags here are added outside the call to _, so only
		// the bare question text goes through it and the tags are always present.
		content.text += "<b>" + _ ("Why don't I see my iSparkle™ lights in the Bluetooth® settings of my mobile device?") + "</b>";
		content.text += "\n";
		content.text += _ ("Lightsets are added from within the iSparkle™ app, not from the Bluetooth® settings area of your mobile device. After ensuring that Bluetooth® is switched ON, simply open the Lights Manager within the app, and add lightsets from there.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Why doesn’t the dimmer slider option show up in some of my patterns modes?</b>");
		content.text += "\n";
		content.text += _ ("The dimmer slider only appears at the bottom of the Patterns window when you are using the “steady” pattern. Other patterns do not support dimming.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Besides the songs built into the app, how do I use my own music with iSparkle™?</b>");
		content.text += "\n";
		content.text += _ ("Add your own (royalty compliant) music to the iSparkle™ app by clicking the “+” button below the list of available songs in Music mode. When you see your music list, simply select the song you wish to add. (You may need to first grant the iSparkle™ app access to your music library.)");
		content.text += "\n\n";
		
		content.text += _ ("<b>What’s the difference between “Voice” and “Music” Modes? </b>");
		content.text += "\n";
		content.text += _ ("In Music mode, your iSparkle™ lightsets will respond to the music playing on your mobile device, regardless of music volume or other noise interference . In Voice mode, the lightsets respond to ambient sound in the room such as karaoke-style singing, music playing from another sound source, etc.");
		content.text += "\n\n";
		
		content.text += _ ("<b>Why are there two timers?</b>");
		content.text += "\n";
		content.text += _ ("iSparkle™ permits you to set two timers for each device or group, so that you can enjoy your iSparkle™ lightsets according to a variety of needs. For instance, you may wish your lights to turn on in the morning before your family rises and turn off before you depart for the day. At the same time, you may wish the lights to turn on once again at sunset and and turn off at bedtime. You may choose to use one, two or no timer functions for each connected lightset.");
		content.text += "\n\n";
		
		content.text += _ ("<b>One or more of my lightsets does not operate as expected…what should I do?</b>");
		content.text += "\n";
		content.text += _ ("If your iSparkle™ lightset does not operate as it should for any reason, first ensure that your device is operating normally and that Bluetooth® is turned ON.  Double-check that the lightset is plugged in, turned on and operating normally. If these conditions do not apply, try turning off all connected lightsets and re-starting both the lightsets and the iSparkle™ app. This should normally resolve any unexpected behavior.");
		content.text += "\n\n";
		
		// The closing line has no separator after it, so the text ends without trailing blank
		// lines.
		content.text += _ ("For more guidance on using  iSparkle™, see our video tutorials online at isparklelight.com");
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// When the parent is named "ViewManager", the title is set back to the given value and a new
	/// MenuView is created; otherwise the title is emptied and the side menu cleared.
	/// </summary>
	public void goBack(string previousViewTitle) {
		if (transform.parent.name.Equals("ViewManager")) {
			SideMenu.Instance.viewTitle.text = previousViewTitle;
			SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
		} else {
			SideMenu.Instance.viewTitle.text = string.Empty;
			SideMenu.Instance.clearMenu();
		}
		// Delete runs on both branches, so this view is removed once the next screen has been
		// prepared.
		Delete();
	}
}
