/*
 * Gates the app behind a product code. Start wipes saved preferences once on first run, fills a
 * code-to-retailer table and sets localized labels. It hides itself at once if a correct code was
 * entered in an earlier session. checkPassword compares the lower-cased input with the accepted
 * codes. On a match it records success, starts notifications and registers the device with the
 * retailer name as "store". Otherwise it shows a red error message. The retailers keys and the
 * codes tested in checkPassword are the same list, so they must change together.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class LoginView : MonoBehaviour {

    public Text labelPassword;
    public Text labelButton;
    public InputField input;

    /// <summary>
    /// Used only to reach the localization method _, since this class is not itself a view.
    /// </summary>
    All2D.All2DView l;

    Dictionary<string, string> retailers = new Dictionary<string, string>();

    void Start () {

        // "reset" is written right after DeleteAll, so the wipe runs only the first time Start
        // runs, and the flag survives its own wipe.
        if (PlayerPrefs.GetInt("reset", 0) == 0)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("reset", 1);
        }

        retailers.Add("ahyi", "Retailer A");
        retailers.Add("lidm", "Retailer B");
        retailers.Add("bauw", "Retailer C");
        retailers.Add("niek", "Retailer D");
        retailers.Add("aqiu", "Retailer E");
        retailers.Add("lodb", "Retailer F");
        retailers.Add("uerg", "Retailer G");
        retailers.Add("sojg", "Retailer H");
        retailers.Add("ango", "Retailer I");
        retailers.Add("eonk", "Retailer J");
        retailers.Add("anxo", "Retailer K");
        retailers.Add("qidl", "Retailer L");
        retailers.Add("kioa", "Retailer M");
        retailers.Add("1379", "Spare");
        retailers.Add("tuin", "Retailer N");
        retailers.Add("tial", "Retailer O");
        retailers.Add("nnup", "Retailer P");

        l = new All2D.All2DView();
        labelPassword.text = l._("Please enter the unique identity code for your iSparkle™ product. This code can be found on the bottom of the power transformer box of your lightset.");
        labelButton.text = l._("Continue").ToUpper();

        // A code accepted earlier skips the prompt and goes straight to notification setup.
        if (PlayerPrefs.GetInt("correctCode", 0) == 1)
        {
            gameObject.SetActive(false);
            GenericSingleton<NotificationManager>.Instance.Init();
        }
    }

    void Update () {
	
	}


    public void checkPassword()
    {

        if (input.text.ToLower().Equals("ahyi")
            || input.text.ToLower().Equals("lidm")
            || input.text.ToLower().Equals("bauw")
            || input.text.ToLower().Equals("niek")
            || input.text.ToLower().Equals("aqiu")
            || input.text.ToLower().Equals("lodb")
            || input.text.ToLower().Equals("uerg")
            || input.text.ToLower().Equals("sojg")
            || input.text.ToLower().Equals("ango")
            || input.text.ToLower().Equals("eonk")
            || input.text.ToLower().Equals("anxo")
            || input.text.ToLower().Equals("qidl")
            || input.text.ToLower().Equals("kioa")
            || input.text.ToLower().Equals("1379")
            || input.text.ToLower().Equals("tuin")
            || input.text.ToLower().Equals("tial")
            || input.text.ToLower().Equals("nnup"))
        {
                gameObject.SetActive(false);
                PlayerPrefs.SetInt("correctCode", 1);

                Hashtable h = new Hashtable();

                // The lookup uses the same lower-cased text as the check, so mixed-case input
                // finds the same key. The indexer would throw for a code that is tested above but
                // missing from retailers.
                h.Add("store", retailers[input.text.ToLower()]);

                GenericSingleton<NotificationManager>.Instance.Init();
                // The store value is set as device data before registerDevice is called.
                LibWelmeto.setDeviceData(h);
                LibWelmeto.registerDevice();
        }
        else
        {
            LightsManager.Instance.message.transform.GetChild(0).GetComponent<Text>().text = l._("Wrong password");
            // Channels are written on a 0 to 255 scale divided by 255, giving a reddish, mostly
            // opaque background with alpha 220/255.
            LightsManager.Instance.message.GetComponent<Image>().color = new Color(255 / 255f, 90 / 255f, 95 / 255f, 220 / 255f);
            LightsManager.Instance.openMessage();
        }

    }

}
