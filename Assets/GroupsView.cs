/*
 * Opens the groups list screen: Start sets the side-menu title and reads the "Groups" JSON from
 * PlayerPrefs into a LightsManager.Groups object, showing noResults when nothing is saved.
 */
using UnityEngine;
using UnityEngine.UI;
using All2D;
using System.Collections.Generic;
using UnityEngine.Events;

public class GroupsView : All2DView {

	private List<string> groupsList = new List<string>();
	private LightsManager.Groups groups;

	public RectTransform layout;
	public GameObject noResults;

	void Start () {

		SideMenu.Instance.viewTitle.text = "Groups List";
		groups = new LightsManager.Groups ();

		string save = PlayerPrefs.GetString ("Groups");
		// PlayerPrefs.GetString returns an empty string for a missing key, which leads to the
		// noResults branch.
		if (save != null && save != string.Empty) {
			groups = JsonUtility.FromJson<LightsManager.Groups> (save);
		} else {
			noResults.SetActive (true);
		}
	}

	private void clickHandler(Button b, string[] addresses) {
		b.onClick.AddListener(() => {
			foreach (string address in addresses) {
				print ("+++++++++++connect to: "+address);
			}
		});
	}

	// Update is called once per frame
	void Update () {

	}

	public void goBack(string previousViewTitle) {

		// A SearchBLEDevices parent rescans and selects menu option 0, a "ViewManager" parent
		// rebuilds MenuView, and any other parent clears the menu.
		if (transform.parent.GetComponent<SearchBLEDevices>() != null) {
			SideMenu.Instance.viewTitle.text = previousViewTitle;
			transform.parent.GetComponent<SearchBLEDevices> ().scanDevices ();

			SideMenu.Instance.selectedOption (0);//back to search
		} else if (transform.parent.name.Equals("ViewManager")) {
			SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
		} else {
			SideMenu.Instance.viewTitle.text = string.Empty;
			SideMenu.Instance.clearMenu();
		}
		Delete();
	}
}
