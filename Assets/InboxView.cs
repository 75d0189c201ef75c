/*
 * Fills the inbox screen with message rows. Start sets the localized title and adds one fixed
 * welcome row. It then adds one row per string stored as JSON under the "Messages" preference.
 * Each row is an instance of the "Items/InboxItem" resource, parented to layout, with its
 * InboxItem message text set. goBack leaves the view, either recreating the menu view or clearing
 * the side menu, and then deletes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class InboxView : All2D.All2DView {

    public Transform layout;

    public Text labelTitle;
    public Text noResults;

    // Use this for initialization
    void Start () {
        labelTitle.text = _ ("INBOX");

        GameObject welcomeItem = (GameObject)Instantiate(Resources.Load("Items/InboxItem"));
        // Passing false keeps the row's local layout values instead of its world position, so it
        // fits the layout container.
        welcomeItem.transform.SetParent(layout, false);
        welcomeItem.GetComponent<InboxItem> ().message.text = _ ("Welcome to iSparkle™! We hope you will enjoy your iSparkle™ lights! Included are a Tutorial, FAQ and User Guide that should answer all your questions about your iSparkle™ lights. If you still cannot find what you need, please visit us at iSparklelight.com for more info.");

        // "empty" is returned when the key was never written, and the check below treats it as
        // having no stored messages.
        string messages=PlayerPrefs.GetString("Messages", "empty");

        if (messages != null && messages!="empty")
        { 
            SideMenu.Messages messageData = JsonUtility.FromJson<SideMenu.Messages>(messages);
            Debug.Log("count: " + messageData.messages.Length);
            foreach (string m in messageData.messages)
            {
                GameObject messageClone = (GameObject)Instantiate(Resources.Load("Items/InboxItem"));
                messageClone.transform.SetParent(layout, false);
                messageClone.GetComponent<InboxItem>().message.text = m;
            }

        } else {
        }


    }

    // Update is called once per frame
    void Update () {
		
	}

    public void goBack(string previousViewTitle)
    {
        // The parent's name decides where the user goes back to. Under the object named
        // "ViewManager", the menu view is recreated with the given title. Anywhere else, the side
        // menu is cleared and its title blanked.
        if (gameObject.transform.parent.name.Equals("ViewManager"))
        {
            SideMenu.Instance.viewTitle.text = previousViewTitle;
            SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
        }
        else {
            SideMenu.Instance.viewTitle.text = string.Empty;
            SideMenu.Instance.clearMenu();
        }
        Delete();
    }
}
