/*
 * Bridges an Android Bluetooth plugin to Unity. LibBluetooth forwards scan, connect and disconnect
 * calls to a plugin object got from a static getInstance, and receives results as single-string
 * messages that its _On methods parse from JSON with JsonUtility. Connected devices are kept as
 * Peripheral objects in a dictionary keyed by id. Later service, characteristic, data and
 * read-ready messages are routed to the matching Peripheral, which raises its own events. IDs are
 * lowercased on the way to the plugin and uppercased on the way back, and Peripheral queues string
 * commands, writing them one at a time behind a two-digit sequence prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LibBluetooth : MonoBehaviour {
	
	public delegate void EmptyDelegate ();
	public event EmptyDelegate onBluetoothOn;
	public event EmptyDelegate onBluetoothOff;
	
	static private AndroidJavaObject _instancePlugin;
	/// <summary>
	/// This getter assigns _instancePlugin without checking it first, so each access calls
	/// getInstance on the plugin class again.
	/// </summary>
	static private AndroidJavaObject instancePlugin {
		get {
			_instancePlugin = new AndroidJavaClass ("com.dravoto.libbluetooth.LibBluetooth").CallStatic<AndroidJavaObject>("getInstance");
			return _instancePlugin;
		}
	}
	
	public bool startScanPeripherals() {
		return instancePlugin.Call<bool> ("startScanPeripherals");
	}
	
	public bool startScanPeripheral(string id) {
		return instancePlugin.Call<bool> ("startScanPeripheral", id);
	}
	
	public void stopScanningPeripherals() {
		instancePlugin.Call ("stopScanningPeripherals");
	}
	
	public void connect(string id) {	
		instancePlugin.Call("connect", id);
	}
	
	public void disconnect(string id) {
		instancePlugin.Call ("disconnect", id);
	}
	
	public delegate void DiscoverDelegate(string name, string id, double rssi, float distance);
	
	public delegate void ConnectDelegate(Peripheral peri);
	
	public delegate void DisconnectDelegate(string id);
	
	public class Peripheral {
		
		
		public string id;
		public string name;
		
		/// <summary>
		/// Target of queued string commands: handleQueue passes these to writeData, so they must be
		/// assigned before the string overload of writeData is used.
		/// </summary>
		public string service;
		public string characteristic;
		/// <summary>
		/// Sequence counter for handleQueue, kept within 0..99 and reset to 0 by _OnDisconnect.
		/// </summary>
		public int cont = 0;
		/// <summary>
		/// While true, handleQueue sends nothing and commands wait in the queue.
		/// </summary>
		public bool busy = false;
		public Queue<string> commands = new Queue<string>();
		
		public Peripheral(string name, string id) {
				this.id = id;
				this.name = name;
		}
		
		public delegate void DiscoverServicesDelegate(string[] idService);
		public event DiscoverServicesDelegate onDiscoverServices;
		
		public delegate void DiscoverCharacteristicsDelegate(string idService, CharacteristicData[] characteristics);
		public event DiscoverCharacteristicsDelegate onDiscoverCharacteristics;
		
		public delegate void CharacteristicReadReadyDelegate(string idService, string idCharacteristic);
		public event CharacteristicReadReadyDelegate onCharacteristicReadReady;
		
		public delegate void DataDelegate(string idService, string idCharacteristic, byte[] data);
		public event DataDelegate onData;
		
		public void _onDiscoverServices(string[] idsService) {
			print("_onDiscoverServices LB" + onDiscoverServices);
			if (onDiscoverServices != null)
				onDiscoverServices (idsService);
		}
		
		public void _onDiscoverCharacteristics(string idService, CharacteristicData[] characteristics) {
			print("_onDiscoverCharacteristics LB" + onDiscoverCharacteristics);
			if (onDiscoverCharacteristics != null)
				onDiscoverCharacteristics (idService, characteristics);
		}
		
		/// <summary>
		/// The payload arrives as Base64 text and is decoded before onData fires;
		/// Convert.FromBase64String throws a FormatException on malformed input.
		/// </summary>
		public void _onData(string idService, string idCharacteristic, string data) {
			print("_Ondata LB" + onData);
			if (onData != null)
				onData (idService, idCharacteristic, System.Convert.FromBase64String (data));
		}
		
		public void _onCharacteristicReadReady(string idService, string idCharacteristic) {
			print("_onCharacteristicReadReady LB" + onCharacteristicReadReady);
			if (onCharacteristicReadReady != null)
				onCharacteristicReadReady (idService, idCharacteristic);
		}	
		
		
		
		

		/// <summary>
		/// Cached after the first access, so all Peripheral instances share one plugin object.
		/// </summary>
		static private AndroidJavaObject _instancePlugin;
		static private AndroidJavaObject instancePlugin {
			get {
				if (_instancePlugin == null)
					_instancePlugin = new AndroidJavaClass ("com.dravoto.libbluetooth.LibBluetooth").CallStatic<AndroidJavaObject>("getInstance");
				return _instancePlugin;
			}
		}
		
		public void scanServices() {
			instancePlugin.Call ("scanServices", id);
		}
		
		public void scanCharacteristics(string idService) {
			// IDs are lowercased for the plugin, while the LibBluetooth handlers uppercase
			// incoming IDs, so subscribers always see uppercase and may pass either case here.
			instancePlugin.Call("scanCharacteristics", id, idService.ToLower());
		}
		
		public void writeData(string idService, string idCharacteristic, byte[] data) {
			// Bytes are Base64-encoded so they can cross to the plugin as a string.
			instancePlugin.Call("writeData", id, idService.ToLower(), idCharacteristic.ToLower(), System.Convert.ToBase64String(data));
		}

        public void receiveData(string idService, string idCharacteristic)
        {
            instancePlugin.Call("receiveData", id, idService.ToLower(), idCharacteristic.ToLower());
        }

		/// <summary>
		/// Queues rather than writes, so calls made while a command is in flight keep their order.
		/// </summary>
		public void writeData(string idService, string idCharacteristic, string data){
			commands.Enqueue(data);
			print (" Handle queue from Libbluetooth write data");
			handleQueue ();
		}
			
		/// <summary>
		/// Sends at most one command per call, and only when busy is false; busy stays true
		/// afterwards, so the next command waits until something clears busy (here _OnDisconnect
		/// does) and handleQueue runs again.
		/// </summary>
		public void handleQueue (){
			print ("Peri handle queue at last to write busy" + busy);
			print ("Peri handle queue at last to write commnads.count" + commands.Count);
			if (busy == false && commands.Count > 0) {
				busy = true;
				print ("send: " + commands.Peek ());
				string sequence;
				Debug.Log ("LB_P_cont_" + cont);
				// Pads the counter to two digits: cont 7 gives "07", so command "ABC" is sent as
				// "07ABC"; cont 42 gives "42".
				if (cont < 10) {
					Debug.Log ("LB_P_cont_if" + cont);
					sequence = "0" + cont.ToString ();
				} else {
					Debug.Log ("LB_P_cont_else" + cont);
					sequence = cont.ToString ();
				}
				// Encoding.ASCII turns any non-ASCII character into '?', so commands should be
				// plain ASCII.
				writeData (service, characteristic, Encoding.ASCII.GetBytes (sequence + commands.Dequeue ()));
				cont += 1;
				// Wraps after 99, keeping the prefix exactly two characters: cont 99 is sent as
				// "99", then becomes 0.
				if (cont >= 100)
					cont = 0;
			}
		
		}
		
		public override string ToString() {
			return string.Format("[ PERIPHERAL -> ID: {0} NAME: {1} ]", id, name);
		}	
	}
	
	/// <summary>
	/// Shapes that JsonUtility fills from plugin messages; field names must match the JSON keys,
	/// and missing keys leave defaults.
	/// </summary>
	[Serializable]
	class DiscoverPeripheral {
		public string name;
		public string id;
		public double rssi;
		public float distance;
	}
	
	[Serializable]
	class ConnectPeripheral {
		public string name;
		public string id;
	}
	
	[Serializable]
	class DiscoverService {
		public string id;
		public string[] idsService;
	}
	
	[Serializable]
	public class DiscoverCharacteristic {
		public string id;
		public string idService;
		public CharacteristicData[] characteristics;
	}
	
	[Serializable]
	public class CharacteristicData {
		public string id;
		public bool canRead;
		public bool canWrite;
	}
	
	[Serializable]
	class CharacteristicCanRead {
		public string id;
		public string idService;
		public string idCharacteristic;
	}
	
	[Serializable]
	class NewData {
		public string id;
		public string idService;
		public string idCharacteristic;
		public string data;
	}
	
	// PUBLIC
	static private	LibBluetooth	_instance;
	  
	/// <summary>
	/// Lazily builds a GameObject carrying the component; only this path creates the peripherals
	/// dictionary the message handlers rely on.
	/// </summary>
	static public LibBluetooth instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("_LibBluetooth");
				
				_instance = go.AddComponent<LibBluetooth>();
				_instance.peripherals = new Dictionary<string, Peripheral>();
			}
			
			return _instance;
		}
	}
	
	static public bool isInstantiated
	{
		get { return _instance != null; }
	}

	Dictionary<string, Peripheral> peripherals;
	
	public event DiscoverDelegate onDiscoverPeripheral;
	public event ConnectDelegate	onConnect;
	public event DisconnectDelegate onDisconnect;
	
	
	// MESSAGES
	public void _OnBluetoothOn(string nothing) {
		if (onBluetoothOn != null) {
			Debug.Log("Unity_OnBluettooth On " + nothing);
			onBluetoothOn();
		}
	}
	
	public void _OnBluetoothOff(string nothing) {
		if (onBluetoothOff != null) {
			Debug.Log("Unity_OnBluettooth Off " + nothing);
			onBluetoothOff();
		}
	}
	
	public void _OnConnect(string data) {
		print ("LibBluetooth _OnConnect is being called " + onConnect);
		// The Peripheral is created and stored only when onConnect has a subscriber; otherwise the
		// id is never added, and later messages for it are dropped by the ContainsKey checks.
		if (onConnect != null) {	
		
			ConnectPeripheral tempPeripheral = JsonUtility.FromJson<ConnectPeripheral>(data);
				
			Peripheral peripheral = new Peripheral(tempPeripheral.name, tempPeripheral.id);
				
			// Indexer assignment replaces any existing entry, so reconnecting yields a fresh
			// Peripheral with an empty queue and no event subscribers.
			peripherals[peripheral.id] = peripheral;
			
			onConnect(peripheral);
			
			Debug.Log("Unity_OnConnect Jason " + data);
			Debug.Log("Unity_OnConnect peripheral " + tempPeripheral);
			
		}
	}
	
	public void _OnDisconnect(string id) {
		
		Debug.Log("LibBluettoth_OnDisConnect Id " + id);
		Debug.Log("on disconnect " + onDisconnect);
		
		if (onDisconnect != null) {
			Debug.Log("Unity_OnDisConnect Id " + id);
			Debug.Log("Peripherals contains id or not on disconnect dict " + peripherals.ContainsKey(id));
			// Clears busy and the counter so queued writes can resume from sequence 00 after
			// reconnecting; this happens only when onDisconnect has a subscriber.
			if (peripherals.ContainsKey(id)){
				peripherals[id].busy = false;
				peripherals[id].cont = 0;
			}
			onDisconnect(id);
		}
		
		else{
			Debug.Log("on disconnect object is null ");
		}
	}
	
	
	public void _OnDiscoverPeripheral(string data) {
		if (onDiscoverPeripheral != null) {	

			DiscoverPeripheral peri = JsonUtility.FromJson<DiscoverPeripheral>(data);
			
			onDiscoverPeripheral(peri.name, peri.id, peri.rssi, peri.distance);
			
			Debug.Log("Unity__OnDiscoverPeripheral Info " + peri);
		}
	}
	
	public void _OnDiscoverServices(string data) {
		print ("LibBluetooth _OnDiscoverServices is being called ");	
		DiscoverService discService = JsonUtility.FromJson<DiscoverService>(data);
		
		// A message without an idsService array is passed on as null rather than failing here.
		if (discService.idsService != null)
			for (int i = 0; i < discService.idsService.Length; i++) {
				discService.idsService [i] = discService.idsService [i].ToUpper ();
			}
		
		// Messages for ids not stored by _OnConnect are ignored.
		if (peripherals.ContainsKey(discService.id))
			peripherals [discService.id]._onDiscoverServices(discService.idsService);
		
	
	}
	
	public void _OnDiscoverCharacteristics(string data) {
		print ("LibBluetooth _OnDiscoverCharacteristics is being called ");
		print (data);
		DiscoverCharacteristic discCharacteristic = JsonUtility.FromJson<DiscoverCharacteristic>(data);

		// Uppercases each characteristic id in place before handing the array to the Peripheral.
		for (int i = 0; i < discCharacteristic.characteristics.Length; i++) {
			discCharacteristic.characteristics [i].id = discCharacteristic.characteristics [i].id.ToUpper();
		}
		
		if (peripherals.ContainsKey(discCharacteristic.id))
			peripherals [discCharacteristic.id]._onDiscoverCharacteristics (discCharacteristic.idService.ToUpper (), discCharacteristic.characteristics);
	}
	
	public void _OnNewData(string data) {
		NewData newData = JsonUtility.FromJson<NewData>(data);
		
		// Data for an unknown id is dropped; the Base64 text is decoded later by
		// Peripheral._onData.
		if (peripherals.ContainsKey(newData.id))
			peripherals [newData.id]._onData (newData.idService.ToUpper (), newData.idCharacteristic.ToUpper (), newData.data);
	}
	
	public void _OnCharacteristicReadReady(string data) {
		CharacteristicCanRead read = JsonUtility.FromJson<CharacteristicCanRead>(data);
		
		if (peripherals.ContainsKey(read.id))
			peripherals [read.id]._onCharacteristicReadReady (read.idService.ToUpper (), read.idCharacteristic.ToUpper ());
	}

}
