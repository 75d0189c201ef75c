/*
 * Fills a user-guide screen with a title and a long instruction text, and handles leaving it.
 * Start builds the text by appending each translatable paragraph through _, with the line breaks
 * between paragraphs added outside _ so layout characters stay out of the keys. goBack either
 * rebuilds the menu under the view manager or clears the side menu, then deletes this view.
 * learnMoreLink hands an external page to the browser.
 */
using All2D;
using UnityEngine;
using UnityEngine.UI;

public class UserGuideView : All2DView
{
    #region Public Variables

    public Text title;
    /// <summary>
    /// Start appends to whatever this component already holds, so any text set before Start stays
    /// in front of the guide.
    /// </summary>
    public Text content;
    #endregion

    #region Mono Behaviour

    // Use this for initialization
    void Start()
    {
        // _ returns each key as written, so the guide shows these exact strings.
        title.text = _("User Guide");
        // The <b> tags are part of the key and render as bold only if the Text component has rich
        // text enabled.
        content.text += _("<b>Follow these instructions to use your iSparkle™ lightsets with your iSparkle™ app:</b>");
        // A single newline follows a heading or list line; a double newline ends a numbered
        // section.
        content.text += "\n";

        content.text += _("1. Plug your iSparkle™ lightset into a power source.");
        content.text += "\n\n";

        content.text += _("2. Ensure Bluetooth® and ”location services” are set to “on” in your device’s settings.");
        content.text += "\n\n";

        content.text += _("3. Open this iSparkle™ App. The “device” screen will open automatically. To connect any device, select it in the device list, turning the checkmark to green.");
        content.text += "\n\n";

        content.text += _("4. Click on the “close” button. This will take you to the iSparkle™ home screen, where you can select “patterns” “music” or “voice” mode.");
        content.text += "\n\n";

        // Sections 1 to 8 each open with their own key, so rewording a heading makes a new key.
        content.text += _("5. Patterns mode: ");
        content.text += "\n";
        content.text += _("In “patterns” mode, you can choose from a range of special lighting effects, or mix and match effects.");
        content.text += "\n";
        content.text += _("a. Turn your light set(s) on");
        content.text += "\n";
        content.text += _("b. Choose the COLOR of your light set(s). You can select:");
        content.text += "\n";
        // Tab and dash are added outside _ so only the word is a key; some later lines keep the
        // dash inside the key instead.
        content.text += "\t" + "—" + _("white");
        content.text += "\n";
        content.text += "\t" + "—" + _("multi-color");
        content.text += "\n";
        content.text += _("c. Choose the FUNCTION of your light set(s). You have a selection of:");
        content.text += "\n";
        // The function entries carry no letter or dash, so they read as plain lines under item c.
        content.text += _("flashing: light will blink on and off");
        content.text += "\n";
        content.text += _("fading: light will start at full brightness and fade to black");
        content.text += "\n";
        content.text += _("steady: light stays on constantly. Steady mode also has a dimmer slider to change the light brightness.");
        content.text += "\n";
        content.text += _("other patterns: Experiment with other functions for different effects!");
        content.text += "\n";
        content.text += _("d. In “Patterns” mode, you can also access the TIMER option. Simply click the green checkmark for one or two desired timers and set a time that you wish your iSparkle™ set to turn on and turn off (for example, so that the set will turn on when you return home from work, turn off when you go to bed, and turn back on when you rise!)");
        content.text += "\n";
        // The closing line of section 5 ends with a double newline, separating it from section 6.
        content.text += _("Press the Save button to confirm all changes.");
        content.text += "\n\n";

        content.text += _("6. Music mode:  ");
        content.text += "\n";
        content.text += _("Your iSparkle™ equipped lights are capable of flashing in time with music on your mobile device. Try different kinds of music to enjoy a range of effects!");
        content.text += "\n";
        content.text += _("a. Choose the COLOR of your light set(s). You have a selection of:");
        content.text += "\n";
        content.text += "\t" + "—" + _("white");
        content.text += "\n";
        content.text += "\t" + "—" + _("multi-color");
        content.text += "\n";
        content.text += _("b. Select your desired MUSIC");
        content.text += "\n";
        content.text += _("—Click beside any pre-loaded song to play the desired tune continuously");
        content.text += "\n";
        content.text += _("—Click the “+” button to add any (DRM-free) songs from your device’s music library");
        content.text += "\n";
        // The note is the last line of section 6; the trailing space inside the key is kept as
        // part of it.
        content.text += _("(NOTE: You may need to disable your phone’s auto-lock to enjoy this mode) ");
        content.text += "\n\n";

        content.text += _("7. Voice Mode: ");
        content.text += "\n";
        content.text += _("In “Voice” Mode, your iSparkle™ lightsets will flash in time with your voice and nearby ambient sound or music. Sing along to music karaoke-style and watch iSparkle™ flash in time with your amazing singing skills!");
        content.text += "\n";
        content.text += _("a. If prompted, allow the iSparkle app to access your device’s microphone");
        content.text += "\n";
        content.text += _("b. Choose the COLOR of your light set(s). You have a selection of:");
        content.text += "\n";
        content.text += "\t" + "—" + _("white");
        content.text += "\n";
        content.text += "\t" + "—" + _("multi-color");
        content.text += "\n";
        content.text += _("c. Sing, or turn on music near your iSparkle™ lightsets ");
        content.text += "\n";
        // This line belongs to section 7 but applies to every mode.
        content.text += _("In any mode, you may return to the main screen by pressing the “<” arrow button, or by clicking the menu icon in the upper left corner of the screen.");
        content.text += "\n\n";

        content.text += _("8. Lightset Management:");
        content.text += "\n";
        content.text += _("In any mode or menu area, you will see the number of connected lightsets indicated in green at the “Manager” bar at the bottom of the screen.");
        content.text += "\n";
        content.text += _("Click the “^” arrow to open the Lightset Manager panel. You may now edit lightset names and create lightset groups.");
        content.text += "\n";
        content.text += _("a. Editing lightset names:");
        content.text += "\n";
        content.text += _("—Click on the “Lights” bar to access the lightsets connected. Each connected iSparkle™ lightset will be indicated next to a green checkmark.");
        content.text += "\n";
        // Subsection a ends with a double newline, so a blank line separates it from subsection b.
        content.text += _("—Click on the pencil icon to change the lightset name (“tree lights,” “window lights,” “icicle light” etc.). Click save to complete the change.");
        content.text += "\n\n";

        content.text += _("b. Creating lightset groups:");
        content.text += "\n";
        content.text += _("—Click on the “Groups” bar to access or create lightset groups. Each iSparkle™ lightset group will be indicated next to a green checkmark. ");
        content.text += "\n";
        content.text += "—" + _("To create a new group, click on NEW GROUP");
        content.text += "\n";
        content.text += "—" + _("Name your group and select each lightset that you wish to include in the new group. Click save to complete the change.");
        content.text += "\n";
        content.text += _("—You can now apply the same effects to multiple lightsets simultaneously. Experiment with different effects in different groups to add maximum sparkle to your holiday lighting and to amaze your neighbors and friends!");
        content.text += "\n";
        content.text += _("More functions and improvements will be released in future versions of the iSparkle™ app! Learn more at www.isparkleapp.com");
        content.text += "\n\n";
        // The text ends with this notice followed by one newline.
        content.text += _("© 2019, GalmeRo Limited. iSparkle™ and the iSparkle™ app are property of GalmeRo, Ltd.  ALL RIGHTS RESERVED");
        content.text += "\n";

    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    #region Button Selectors
    /// <summary>
    /// Calls the view manager go back action.
    /// </summary>
    public void goBack(string previousViewTitle)
    {
        // The parent's object name decides where to go back. Directly under an object named
        // ViewManager, the title becomes previousViewTitle and a MenuView is created; anywhere
        // else the title is emptied and the side menu is cleared.
        if (gameObject.transform.parent.name.Equals("ViewManager"))
        {
            SideMenu.Instance.viewTitle.text = previousViewTitle;
            // CreateView loads Views/MenuView from Resources and parents it under the view
            // manager, keeping its local layout.
            SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
        }
        else
        {
            SideMenu.Instance.viewTitle.text = string.Empty;
            SideMenu.Instance.clearMenu();
        }
        // Runs in both cases; Unity destroys the object at the end of the frame, so the calls
        // above run with it still present.
        Delete();
    }
    /// <summary>
    /// Open URL in the user main browser
    /// </summary>
    public void learnMoreLink()
    {
        // The platform opens the address in the default browser or an app registered for it.
        Application.OpenURL("http://www.lightset-info.example");
    }
    #endregion

}
