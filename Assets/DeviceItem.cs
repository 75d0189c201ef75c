using UnityEngine;

/// <summary>
/// A row of the devices search screen, for the device at address.
/// </summary>
public class DeviceItem : MonoBehaviour {
	public string address;
}
