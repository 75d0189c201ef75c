using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the groups tab: its name, the connect, open and edit buttons, and the list of its lights.
/// </summary>
public class GroupItem_new : MonoBehaviour {
	public Text name;
	public Button connect;
	public Button open;
	public Button edit;
	public Transform lightsLayout;
}
