/*
 * Main menu screen. Start localizes the button labels and resets the side menu. openView maps a
 * view name to a side-menu index and opens that view as a child of this one: search 0, device 1,
 * music 2, microphone 3, inbox 4, about 5, FAQ 6, user guide 7. Names not listed do nothing. The
 * music view alone is opened through a coroutine, after the loader is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MenuView : All2D.All2DView {

    public Text labelPatterns;
    public Text labelMusic;
    public Text labelVoice;
    public Text labelInbox;
    public Text labelAbout;
    public Text labelFaq;
    public Text labelUserGuide;


    // Use this for initialization
    void Start () {

        labelPatterns.text = _ ("Patterns");
        labelMusic.text = _ ("Music");
        labelVoice.text = _ ("Voice");
        labelInbox.text = _ ("Inbox");
        labelAbout.text = _ ("About");
        labelFaq.text = _ ("FAQ");
        labelUserGuide.text = _ ("User Guide");

        // Clearing the title and selection here marks the menu as the current screen whenever a
        // view returns to it.
        SideMenu.Instance.viewTitle.text = string.Empty;
        SideMenu.Instance.clearMenu();
    }

    // Update is called once per frame
    void Update () {
		
	}

    public void openView(string name)
    {
        switch (name)
        {
            case "SearchBLEDevicesView":
                SideMenu.Instance.selectedOption(0);
                CreateView(name, this, true);
                break;
            case "DeviceView":
                SideMenu.Instance.selectedOption(1);
                CreateView(name, this, true);
                break;
            case "MicrophoneView":
                SideMenu.Instance.selectedOption(3);
                CreateView(name, this, true);
                break;
            case "MusicView":
                // The loader is switched on here. createView then waits for two end-of-frame
                // points before building the view, so a frame with the loader visible is rendered
                // first.
                SideMenu.Instance.loader.SetActive(true);
                SideMenu.Instance.selectedOption(2);
                StartCoroutine(createView(name));

                break;

            case "InboxView":
                SideMenu.Instance.selectedOption(4);
                CreateView(name, this, true);

                break;
            case "AboutView":
                SideMenu.Instance.selectedOption(5);
                CreateView(name, this, true);
                break;
            case "FaqView":
                SideMenu.Instance.selectedOption(6);
                CreateView(name, this, true);
                break;
            case "UserGuideView":
                SideMenu.Instance.selectedOption(7);
                CreateView(name, this, true);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Both waits must finish before CreateView runs; the view is then added as a child of this
    /// menu.
    /// </summary>
    IEnumerator createView(string name)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        CreateView(name, this, true);
    }


}
