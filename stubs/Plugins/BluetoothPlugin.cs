// Stands in for the phone's Bluetooth LE Java plugin (com.dravoto.libbluetooth.LibBluetooth) and the light sets themselves:
// every device in range answers as a light set; the app's own name check decides which it connects.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using UnityEngine;

[JavaClass("com.dravoto.libbluetooth.LibBluetooth")]
public class BluetoothPlugin {
	// The light sets' GATT ids, as LightsManager names them (a phone reports them in lower case).
	const string LightService = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
	const string ReadCharacteristic = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
	const string WriteCharacteristic = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
	const string Receiver = "_LibBluetooth";

	static BluetoothPlugin instance;
	static bool bluetoothOn = true;
	static bool scanning;
	static readonly Dictionary<string, string> inRange = new Dictionary<string, string>(); // id -> name
	static readonly HashSet<string> connected = new HashSet<string>();

	static BluetoothPlugin() {
		Engine.Reset += () => {
			instance = null;
			bluetoothOn = true;
			scanning = false;
			inRange.Clear();
			connected.Clear();
		};
	}

	public static BluetoothPlugin getInstance() {
		return instance ??= new BluetoothPlugin();
	}

	// Player: a device comes in range; a running scan reports it.
	public static void PutInRange(string name, string id) {
		id = id.ToLowerInvariant();
		inRange[id] = name;
		if (bluetoothOn && scanning)
			Discovered(id);
	}

	// Player: Bluetooth switched off (connections drop) or on.
	public static void SetBluetooth(bool on) {
		if (on == bluetoothOn)
			return;
		bluetoothOn = on;
		if (on) {
			Send("_OnBluetoothOn", "");
		} else {
			scanning = false;
			connected.Clear();
			Send("_OnBluetoothOff", "");
		}
	}

	public bool startScanPeripherals() {
		if (!bluetoothOn)
			return false;
		scanning = true;
		foreach (string id in inRange.Keys)
			Discovered(id);
		return true;
	}

	public bool startScanPeripheral(string id) {
		if (!bluetoothOn)
			return false;
		id = id.ToLowerInvariant();
		if (inRange.ContainsKey(id))
			Discovered(id);
		return true;
	}

	public void stopScanningPeripherals() {
		scanning = false;
	}

	public void connect(string id) {
		id = id.ToLowerInvariant();
		if (!bluetoothOn || !inRange.ContainsKey(id))
			return;
		connected.Add(id);
		Send("_OnConnect", Json(new { name = inRange[id], id }));
	}

	public void disconnect(string id) {
		id = id.ToLowerInvariant();
		if (connected.Remove(id))
			Send("_OnDisconnect", id);
	}

	public void scanServices(string id) {
		id = id.ToLowerInvariant();
		if (!connected.Contains(id))
			return;
		Send("_OnDiscoverServices", Json(new { id, idsService = new[] { LightService } }));
	}

	public void scanCharacteristics(string id, string idService) {
		id = id.ToLowerInvariant();
		if (!connected.Contains(id))
			return;
		var characteristics = idService.ToLowerInvariant() == LightService
			? new object[] {
				new { id = ReadCharacteristic, canRead = true, canWrite = false },
				new { id = WriteCharacteristic, canRead = false, canWrite = true } }
			: new object[0];
		Send("_OnDiscoverCharacteristics", Json(new { id, idService = idService.ToLowerInvariant(), characteristics }));
	}

	public void writeData(string id, string idService, string idCharacteristic, string base64) {
		id = id.ToLowerInvariant();
		if (!connected.Contains(id) || idCharacteristic.ToLowerInvariant() != WriteCharacteristic)
			return;
		string command = Encoding.ASCII.GetString(Convert.FromBase64String(base64));
		Console.WriteLine(id + " <- " + command);
		// The light acknowledges with the command's sequence number and "AK" on its read characteristic.
		string reply = (command.Length >= 2 ? command.Substring(0, 2) : command) + "AK";
		Send("_OnNewData", Json(new {
			id, idService = LightService, idCharacteristic = ReadCharacteristic,
			data = Convert.ToBase64String(Encoding.ASCII.GetBytes(reply)) }));
	}

	public void receiveData(string id, string idService, string idCharacteristic) {
		id = id.ToLowerInvariant();
		if (!connected.Contains(id))
			return;
		Send("_OnCharacteristicReadReady", Json(new {
			id, idService = idService.ToLowerInvariant(), idCharacteristic = idCharacteristic.ToLowerInvariant() }));
	}

	static void Discovered(string id) {
		Send("_OnDiscoverPeripheral", Json(new { name = inRange[id], id, rssi = -60.0, distance = 1.0f }));
	}

	static string Json(object o) {
		return JsonSerializer.Serialize(o);
	}

	static void Send(string method, string message) {
		UnityPlayer.UnitySendMessage(Receiver, method, message);
	}
}
