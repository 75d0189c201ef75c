using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inbox message.
/// </summary>
public class InboxItem : MonoBehaviour {
	public Text message;
}
