using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each message that the notification service delivers after Init for the inbox, in the "Messages"
/// preference as SideMenu.Messages JSON.
/// </summary>
public class NotificationManager : MonoBehaviour {

	private bool listening;

	public void Init () {
		if (!listening) {
			listening = true;
			NotificationService.MessageReceived += OnMessageReceived;
		}
	}

	void OnMessageReceived (string message) {
		SideMenu.Messages data = new SideMenu.Messages ();
		data.messages = new string[0];
		string saved = PlayerPrefs.GetString ("Messages", "empty");
		if (saved != "empty") {
			data = JsonUtility.FromJson<SideMenu.Messages> (saved);
		}
		List<string> messages = new List<string> (data.messages);
		messages.Add (message);
		data.messages = messages.ToArray ();
		PlayerPrefs.SetString ("Messages", JsonUtility.ToJson (data));
	}

	void OnDestroy () {
		if (listening) {
			NotificationService.MessageReceived -= OnMessageReceived;
		}
	}
}
