using UnityEngine;
using All2D;

/// <summary>
/// About screen: its text is part of the layout; the back button returns as the other menu views do.
/// </summary>
public class AboutView : All2DView {

	public void goBack (string previousViewTitle) {
		if (transform.parent.name.Equals ("ViewManager")) {
			SideMenu.Instance.viewTitle.text = previousViewTitle;
			SideMenu.Instance.viewManager.CreateView ("MenuView", SideMenu.Instance.viewManager);
		} else {
			SideMenu.Instance.viewTitle.text = string.Empty;
			SideMenu.Instance.clearMenu ();
		}
		Delete ();
	}
}
