using System;
using UnityEngine;
using UnityEngine.UI;
using All2D;

/// <summary>
/// The bar above every view: its title, the loader, and the menu entries whose marks show the open view.
/// </summary>
public class SideMenu : MonoBehaviour {

	public static SideMenu Instance { get; private set; }

	public Text viewTitle;
	public GameObject loader;
	public All2DViewManager viewManager;
	/// <summary>
	/// One mark per menu entry, numbered as MenuView numbers them: 0 devices, 1 patterns, 2 music, 3 voice,
	/// 4 inbox, 5 about, 6 FAQ, 7 user guide.
	/// </summary>
	public GameObject[] options;

	[Serializable]
	public class Messages {
		public string[] messages;
	}

	void Awake () {
		Instance = this;
	}

	public void selectedOption (int option) {
		for (int i = 0; i < options.Length; i++) {
			options [i].SetActive (i == option);
		}
	}

	public void clearMenu () {
		selectedOption (-1);
	}
}
