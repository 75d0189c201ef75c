using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The confirm dialog: its question and the name of what it asks about.
/// </summary>
public class Confirm : MonoBehaviour {
	public Text message;
	public Text name;
}
