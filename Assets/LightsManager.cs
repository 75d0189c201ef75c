/*
 * Connects to Bluetooth LE lights through the LibBluetooth instance, keeps track of their state
 * and sends them pattern commands. Discovery adds ids to found and queue, and Update drains queue
 * through handleQueue and tryConnect no more than once every 0.2 seconds. onConnect then runs
 * service discovery, characteristic discovery, a read and a reply check before a light is stored
 * in lightsToWrite. The callbacks, click handlers and coroutines all share the found, listed,
 * connected, lights and lightsToWrite collections and the single userInteraction flag. Light
 * names, ids to reconnect and group membership are kept in PlayerPrefs as strings and JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static LibBluetooth;
using UnityEngine.EventSystems;
using All2D;

/// <summary>
/// Acts as the scene's single manager: Awake publishes it through Instance, and Start must run
/// before any Bluetooth callback because Start creates every collection those callbacks touch.
/// </summary>
[Serializable]
public class LightsManager : MonoBehaviour {

  /// <summary>
  /// Maps each discovered id to true when the last tap on its row asked to disconnect, and false
  /// otherwise. ReCheckForDevices reads this map so it does not reconnect a light the user turned
  /// off. onNewPeripheral adds a false entry for every id it puts in found, so every id in found
  /// has a key here.
  /// </summary>
  Dictionary<string, bool> userInteractedKeys;

  /// <summary>
  /// Translator used for every visible string, including the connected counter that Update rebuilds
  /// each frame.
  /// </summary>
  All2DView l;

  public Text labelTabLights;
  public Text belTabGroups;
  public Text labelSearching;
  public Text labelButtonAllLights;
  public Text labelButtonClose;
  public Text labelButtonManager;
  public Text labelEditName;
  public Text labelButtonCancelEdit;
  public Text labelButtonSaveEdit;
  public Text labelButtonNewGroup;
  public Text labelEditGroupSelectLights;
  public Text labelButtonEditGroupCancel;
  public Text labelButtonEditGroupSave;
  public Text labelConfirmCancel;
  public Text labelConfirmSave;
  public EventSystem eventSystem;
  public Canvas canvas;

  public Text connectedLights;

  public GameObject disconnectButton;
  public GameObject popUpDisconnect;

  public All2DViewManager viewManager;

  Groups groups;

  //Devices panel var

  public RectTransform devicesPanel;

  Vector2 startPosition;

  public Transform layout;

  public float speed;

  public iSparkles lightsData;

    // Edit panel vars

  public GameObject panelEdit;
  public Button diconnectButton;
  public Button changeNameButton;
  public InputField inputText;

  //Group vars

  public Transform layoutGroups;

  public Transform layoutLights;

  public GameObject panelGroups;
  public GameObject panelOptions;

  public Text groupNameOptions;

  public Button buttonConnectToGroup;
  public Button buttonEditGroup;
  public Button buttonDeleteGroup;

  public GameObject panelEditGroup;

  public InputField groupName;

  public GameObject panelLightsList;

  public Transform layoutLightsList;

  public GameObject panelOptionsEditLight;

  public Button butotnChangeLightName;

  public Button buttonRemoveLightFromGroup;

  public InputField lightNameEditLight;

  public Text groupId;

  private bool newGroup;

  const string glyphs = "abcdefghijklmnopqrstuvwxyz0123456789";

  public RectTransform message;

  public int selectedPattern;

  public GameObject tabLightsButton;
  public GameObject tabGroupsButton;
  public GameObject tabLights;
  public GameObject tabGroups;

  public Dictionary<string, bool> lightsStatus = new Dictionary<string, bool>();

  public List<string> DeviceList = new List<string>();

  public List<string> SelectedDeviceList = new List<string>();

  static string groupPrefix = "GROUP_";

  /// <summary>
  /// Points to the last instance whose Awake ran, so other scripts can reach this manager without a
  /// scene lookup.
  /// </summary>
  public static LightsManager Instance { get; private set; }

  void Awake() {
    Instance = this;
  }

  /// <summary>
  /// Disconnects every id still counted as connected so that no link is left open when the app
  /// exits.
  /// </summary>
  void OnApplicationQuit() {
    foreach (string id in connected) {
      print("disconnect from LM_OnApplicationQuit");
      instance.disconnect(id);
    }
  }

  // Use this for initialization
  void Start() {
        // Can start before the collections below are created, because the coroutine waits 5
        // seconds before it first reads found or connected.
        StartCoroutine(ReCheckForDevices());
    userInteractedKeys = new Dictionary<string, bool>();
    l = new All2DView();
    labelTabLights.text = l._("Lights");
    belTabGroups.text = l._("Groups");
    labelSearching.text = l._("Searching for lights...");
    labelButtonAllLights.text = l._("All lights");
    labelButtonClose.text = l._("Close");
    labelButtonManager.text = l._("Manager");
    labelEditName.text = l._("Edit light name:");
    labelButtonCancelEdit.text = l._("Cancel").ToUpper();
    labelButtonSaveEdit.text = l._("Save").ToUpper();
    labelButtonNewGroup.text = l._("New Group").ToUpper();
    labelEditGroupSelectLights.text = l._("Select lights to add to the group");
    labelButtonEditGroupCancel.text = l._("Cancel").ToUpper();
    labelButtonEditGroupSave.text = l._("Save").ToUpper();
    labelConfirmSave.text = l._("Save").ToUpper();
    labelConfirmCancel.text = l._("Cancel").ToUpper();
    m_restartText.text = l._("Bluetooth® is now turned on, please restart the app. For troubleshooting: www.isparklelight.com");

    // lastConnectionTry is set to 0 so that the first Update can dequeue at once.
    queue = new Queue<string>();
    lastConnectionTry = 0;

    ledChannel = 1;
    selectedPattern = 0;

    lightsToWrite = new Dictionary<string, Peripheral>();

    // Scales the drag threshold with the canvas, so that small finger movements on list buttons
    // count as clicks: a scale factor of 2 gives 10 pixels.
    eventSystem.pixelDragThreshold = (int)(5f * canvas.scaleFactor);

    // These collections must exist before the handlers below are subscribed and the scan starts,
    // because every callback reads or writes them.
    peripherals = new Dictionary<string, PeripheralLine>();
    found = new List<string>();
    connected = new List<string>();
    listed = new List<string>();
    lights = new Dictionary<string, PeripheralLine>();
    userInteraction = false;

    // When Bluetooth comes back on, scanning restarts so that lights are rediscovered and queued
    // again through onNewPeripheral.
    instance.onBluetoothOn += () => {
      print("Bluetooth ON");
      instance.startScanPeripherals();
    };

    // When Bluetooth goes off, every listed row loses both marks, its button becomes clickable
    // again, and its id leaves connected, so the counter and the group marks drop to zero for
    // those lights.
    instance.onBluetoothOff += () => {
      print("Bluetooth Off");
       print("On Bluetooth off connected length" + connected.Count);
       print("On Bluetooth off listed length" + listed.Count);
       for (int i = 0; i < connected.Count; i++) {
                    Debug.Log("onBluetoothOff connected list cotains " +connected[i]);
       }
       for (int j = 0; j < listed.Count; j++) {
                    Debug.Log("onBluetoothOff listed list cotains " +listed[j]);
       }
          foreach (string l in listed)
          {
              Debug.Log("onBluetoothOff Listed list cotains " + listed.Count );
              lights[l].check.transform.GetChild(1).gameObject.SetActive(false);
              lights[l].check.transform.GetChild(2).gameObject.SetActive(false);
              lights[l].check.GetComponent<Button>().enabled = true;
              print("On bluetooth off is 'connected' list contains id ?" + connected.Contains(l));
              connected.Remove(l);
              print("On bluetooth off is 'connected' list contains id post removal ?" + connected.Contains(l));

          }
    };

    // onDisconnect, onConnect and onNewPeripheral drive the whole connection state machine; they
    // must be subscribed before startScanPeripherals so that no early discovery is missed.
    instance.onDiscoverPeripheral += onNewPeripheral;
    instance.onConnect += onConnect;
    instance.onDisconnect += onDisconnect;

    instance.startScanPeripherals();

    wrapper = new Wrapper();
  }

    /// <summary>
    /// Runs forever in 5-second steps and re-queues lights that were discovered but are not
    /// connected. A light is skipped when its userInteractedKeys entry is true, so a light the user
    /// turned off stays off.
    /// </summary>
    IEnumerator ReCheckForDevices() {
        while (true) {
            yield return new WaitForSeconds(5f);
            // Compares counts only: with 3 found and 3 connected nothing is re-queued, even if
            // connected holds an id that found does not.
            if (connected.Count < found.Count) {
                foreach (string i in found) {
                    Debug.Log("Found count in recheck " + found.Count);
                    Debug.LogError("Beware of Me " + i);
                    Debug.Log("Found count in recheck " + found.Count);
                    Debug.Log("IsPseudoConnected count in recheck " + IsPseudoConnected(i));
                    if (!IsPseudoConnected(i))
                    {
                        Debug.LogError("USER STATE for " + i + "is " + userInteractedKeys[i]);
                        // The indexer needs a key for i; onNewPeripheral adds one for every id it
                        // puts in found.
                        if (userInteractedKeys[i])
                        {
                            Debug.LogError("USER INTERACTED");
                        }
                        else
                        {
                            Debug.LogError("USER NOT INTERACTED");
                            Debug.LogError("Beware of Pseudo");
                            queue.Enqueue(i);
                        }
                    }
                    else
                    {
                        Debug.LogError("Already Connected");
                    }
                }
                Debug.Log(" Handle queue from LightsManager Recheck from devices");
                // Tries to dequeue at once instead of waiting for the next Update; the
                // lastConnectionTry gate in handleQueue still applies.
                handleQueue();
            }
        }

    }

  /// <summary>
  /// Seconds left before handleQueue may start another connection attempt; handleQueue sets it and
  /// Update counts it down.
  /// </summary>
  double lastConnectionTry;

  // Update is called once per frame
  void Update() {

    // Rebuilt every frame from connected, so it shows any change to that list without a separate
    // refresh call.
    lightsConnected.text = connected.Count.ToString() + "  " + l._("lights connected");

    // Counts down the gap set in handleQueue. It is clamped back to 0 before a call so it cannot
    // drift far negative and let a burst of attempts through.
    lastConnectionTry -= Time.deltaTime;
    if (lastConnectionTry <= 0) {
      lastConnectionTry = 0;
      handleQueue();
    }

  }

  /// <summary>
  /// Starts at most one tryConnect per call, and only when the gap has run out. Setting
  /// lastConnectionTry to 0.2 before dequeuing means that Update and ReCheckForDevices together
  /// cannot start two attempts within 0.2 seconds. An empty queue leaves the gap at 0.
  /// </summary>
  void handleQueue() {
    if (lastConnectionTry <= 0)
    {
      {
        if (queue.Count > 0)
        {

          print("----------------- handleQueue");
          lastConnectionTry = 0.2;

          string id = queue.Dequeue();
          StartCoroutine(tryConnect(id));

        }
      }
    }
  }

  List<string> connectionsTry = new List<string>();

  /// <summary>
  /// Connects right away on a first attempt and marks the id as pending for 10 seconds. If the id
  /// is already pending (queued twice within that window), it waits 2 seconds before calling
  /// connect again.
  /// </summary>
  IEnumerator tryConnect(string id) {
    print("try connect to " + (connectionsTry.Contains(id)));
    if (connectionsTry.Contains(id)) {
      yield return new WaitForSeconds(2);
      instance.connect(id);
    } else {
      connectionsTry.Add(id);
      instance.connect(id);
      yield return new WaitForSeconds(10);
      print("try connect inside " + (connectionsTry.Contains(id)));
      // The id is still pending only if neither onConnect nor onDisconnect removed it during the
      // 10 seconds. Removing it here means the next attempt takes the first-attempt path again.
      if (connectionsTry.Contains(id)) {
        print("connection timeout, disconnect from " + id);
        print("connection timeout instance " + instance);
        connectionsTry.Remove(id);
      }
    }

  }

  /// <summary>
  /// True when the id is in connected, whether or not its peripheral has reached lightsToWrite.
  /// </summary>
  bool IsPseudoConnected(string id)
  {
        return connected.Contains(id);
    }

  /// <summary>
  /// Handles every disconnect, whether the user asked for it or the link dropped. It resets the
  /// row, and it forgets the persisted state only when userInteraction is set.
  /// </summary>
  void onDisconnect(string id) {
    Debug.Log("In onDisconnect");

    print("connecttionsTry.contains id " + (connectionsTry.Contains(id)));
    if (connectionsTry.Contains(id))
    {
      connectionsTry.Remove(id);
    }
    for (int i = 0; i < connected.Count; i++) {
       Debug.LogError("content of connected list " + (connected[i]));
    }
    // List.Remove drops only the first matching entry, so the check at the end of this method sees
    // the id only if it was in connected more than once.
    connected.Remove(id);
    print("DISCONNECT & removed from connected list ");
    print("In disconnect , is listed list contains id " + listed.Contains(id));
    // Only ids with a row have an entry in lights; other ids skip the UI reset, because the
    // indexer would fail for them.
    if (listed.Contains(id))
    {
      lights[id].check.transform.GetChild(1).gameObject.SetActive(false);
      lights[id].check.transform.GetChild(2).gameObject.SetActive(false);
      lights[id].check.GetComponent<Button>().enabled = true;

      // userInteraction is one shared flag, not kept per id. The first listed light to disconnect
      // while it is set clears it and loses its persisted state.
      if (userInteraction)
      {
        userInteraction = false;
        // Dropping the id from the saved "Connected" list makes isConnected false for it, so
        // onConnect will not auto-resume it later.
        removeConnected(id);
        print("is connected list still contains id  after removal" + connected.Contains(id));
        print("is listed list still contains id " + listed.Contains(id));

        connected.Remove(id);
        print("is lightsToWrite dict contains key " + lightsToWrite.ContainsKey(id));

        // Removing the id from lightsToWrite keeps setPattern from writing to a peripheral that
        // has gone.
        if (lightsToWrite.ContainsKey(id))
        {
          lightsToWrite.Remove(id);
        }
      }

    }
    // Shows the pending mark and queues a reconnect, and sets userInteraction so that the later
    // read-ready event marks the light as connected.
    if (connected.Contains(id))
    {
      Debug.Log("disconnect last connected list contains id");
      userInteraction = true;
      lights[id].check.transform.GetChild(1).gameObject.SetActive(false);
      lights[id].check.transform.GetChild(2).gameObject.SetActive(true);
      queue.Enqueue(id);
    }

  }

  /// <summary>
  /// Subscribes to the per-peripheral events in the order they fire: services, then
  /// characteristics, then read-ready, then data. Each step starts the next, through
  /// scanCharacteristics and receiveData.
  /// </summary>
  void onConnect(Peripheral peri) {

    print("UNITY -> CONNECT PERI " + peri);
    print("UNITY -> connectionsTry.Contains peri id: " + connectionsTry.Contains(peri.id));

       print("On connect connected length" + connected.Count);
       print("On connect listed length" + listed.Count);
       for (int i = 0; i < connected.Count; i++) {
                    Debug.Log("onBluetoothOff connected list cotains " +connected[i]);
       }
       for (int j = 0; j < listed.Count; j++) {
                    Debug.Log("onBluetoothOff listed list cotains " +listed[j]);
       }

    // The connect succeeded, so the id is no longer pending; tryConnect's 10-second check will
    // then leave it alone.
    if (connectionsTry.Contains(peri.id))
    {
      connectionsTry.Remove(peri.id);
    }
    // scanServices is called before the handler below is attached, which works only if the
    // discovery result arrives after this call returns.
    peri.scanServices();
    peri.onDiscoverServices += (idServices) => {
      print("discover service " + (idService.Length) + " in peripheral " + (peri.name));
      bool contiene = false;
      // A peripheral is accepted if its name is exactly this literal or if it advertises the
      // service idService; other peripherals are disconnected at the end of this handler.
      if (peri.name == "iSparkle")
        contiene = true;
      else
        foreach (string id in idServices) {
          if (id == idService)
            contiene = true;
        }
      Debug.Log("On Connect Contains" + (contiene));
      if (contiene) {
        print("It'S A LIGHT!");
        print(" 'listed' contains peri.id  " + listed.Contains(peri.id));
        // The first connection in this session creates the list row. Later connections of an id
        // that is already listed skip straight to reading characteristics.
        if (!listed.Contains(peri.id))
        {
          Debug.Log("iSparkle string before "+PlayerPrefs.GetString(peri.id));
          // "0" stands for "no saved name" throughout this class: changeiSparkleName and the group
          // rows test for it in the same way.
          string nameiSparkle = PlayerPrefs.GetString(peri.id, "0");
          Debug.Log("iSparkle string after " +nameiSparkle);
          GameObject l = Instantiate(Resources.Load("Items/LightItem_new")) as GameObject;
          l.transform.SetParent(layout.transform, false);
          l.GetComponent<LightItem_new>().id = peri.id;

          Debug.LogError("LM Onconnect check if iSparkle saved "+nameiSparkle);
          // A saved name means the light was seen in an earlier session; with no saved name, the
          // first contact only names the light and disconnects it.
          if(nameiSparkle!="0")
          { Debug.Log(" if of check isparkle saved ");
            l.GetComponent<LightItem_new>().name.text = nameiSparkle;

            print(" isconnected (peri.id)  " + isConnected(peri.id));

            // Lights found in the persisted "Connected" list resume automatically: the row shows
            // the pending mark, its button is disabled, and the characteristic scan continues
            // towards read-ready.
            if(isConnected(peri.id))
            {
              Debug.Log("if of check isparkle saved isconnected to call scan");
              userInteraction = true;
              l.GetComponent<LightItem_new>().check.enabled = false;
              l.GetComponent<LightItem_new>().check.transform.GetChild(2).gameObject.SetActive(true);
              peri.scanCharacteristics(idService);


            }
            else
            {
              Debug.Log("if of check isparkle saved isconnected to call connect");
              // The light is named but was not left connected, so connect is requested again on an
              // id that just connected.
              instance.connect(peri.id);

            }
          }
          else
          {
            Debug.Log("else of check isparkle saved to call disconnect");
            print("disconnect from LM_onConnect");
            // The default name numbers rows by the child count of layout after the new row is
            // added. With two rows already present, the new light becomes "iSparkle 3"; the name
            // is saved before the disconnect.
            l.GetComponent<LightItem_new>().name.text = "iSparkle " + layout.transform.childCount;
            PlayerPrefs.SetString(peri.id, l.GetComponent<LightItem_new>().name.text);
            instance.disconnect(peri.id);
          }
          // An entry may already exist if onCharacteristicReadReady created one without a check
          // object; either way, the row's check button is bound to the id.
          if (!lights.ContainsKey(peri.id)) {
            PeripheralLine pl = new PeripheralLine();
            pl.check = l.GetComponent<LightItem_new>().check.gameObject;
            lights.Add(peri.id, pl);
          }
          else
            lights[peri.id].check = l.GetComponent<LightItem_new>().check.gameObject;

          // Adding the id to listed marks its row as built, so a reconnect takes the else branch
          // below rather than building a duplicate row.
          listed.Add(peri.id);
          clickHandler(l.GetComponent<LightItem_new>().check, peri.id);
          clickHandlerEdit(l.GetComponent<LightItem_new>().edit, peri.id, l.GetComponent<LightItem_new>().name.text);
        }
        else {
          // An id that is already listed always counts as a user-driven connect, so the read-ready
          // step below will mark it as connected.
          userInteraction = true;
          LightItem_new l = getLightItemFromLayout(peri.id);
          l.check.enabled = false;
          l.check.transform.GetChild(2).gameObject.SetActive(true);
          peri.scanCharacteristics(idService);
        }

      }
      else {
        print("disconnect from LM_onConnect 1");
        instance.disconnect(peri.id);
      }
    };
    // Reading starts only if the peripheral exposes readCharacteristic; otherwise the chain stops
    // here and the light never reaches lightsToWrite.
    peri.onDiscoverCharacteristics += (idService, characteristics) => {
      print("discover characteristic " + (characteristics.Length) + " in peripheral " + (peri.name));
      bool contains = false;
      foreach (CharacteristicData cd in characteristics)
      {
          if (cd.id == readCharacteristic) contains = true;
      }
      if (contains)
      {
          print("receive data");
          peri.receiveData(idService, readCharacteristic);
      } else
      {
          print("Characteristic Doesn't Contain");
      }
    };
    // Only when userInteraction is set does this commit the light: it is saved to "Connected",
    // added to connected and stored in lightsToWrite with the write characteristic and service.
    // Without the flag, the read still completes but nothing changes.
    peri.onCharacteristicReadReady += (idService, idCharacteristic) => {
      print("send data");
      print("char ready idservice " + idService);

      if (userInteraction)
      {
        userInteraction = false;
        addConnected(peri.id);
        if (!connected.Contains(peri.id))
        {
          connected.Add(peri.id);
        }

        peri.characteristic = writeCharacteristic;
        peri.service = this.idService;
        // Removing and then adding replaces any older Peripheral stored for this id with the
        // current object, so sendCommands writes through the live connection.
        lightsToWrite.Remove(peri.id);
        print("lightsToWrite contains key or not " + lightsToWrite.ContainsKey(peri.id));

        if (!lightsToWrite.ContainsKey(peri.id))
        {
          lightsToWrite.Add(peri.id, peri);
        }

        print("light contains key or not " + lights.ContainsKey(peri.id));
        if (!lights.ContainsKey(peri.id))
        {
          PeripheralLine pl = new PeripheralLine();
          lights.Add(peri.id, pl);
        }
        lights[peri.id].peripheral = peri;
        // Child 1 of the check object is the connected mark and child 2 is the pending mark; the
        // button is enabled again so the user can tap to disconnect.
        lights[peri.id].check.transform.GetChild(1).gameObject.SetActive(true);
        lights[peri.id].check.transform.GetChild(2).gameObject.SetActive(false);
        lights[peri.id].check.GetComponent<Button>().enabled = true;
        print("Char ready peri details " + lights[peri.id].peripheral);
        print("Char ready busy status in CharReadReady"+peri.busy);


      }
    };
    // Each reply is decoded as UTF-8, and its last two characters decide what happens next: "NA"
    // drops the link, and anything else frees the peripheral to send its next queued command.
    peri.onData += (idService, idCharacteristic, data) => {
        print("data onData id service " +idService+"char "+idCharacteristic+"data "+data.Length);
      print("received " + System.Text.Encoding.UTF8.GetString(data, 0, data.Length) + " from " + peri.name);
      string result = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
      // Substring needs at least two characters here; for example, a reply ending in "AK" keeps
      // "AK".
      result = result.Substring(result.Length - 2);
      print("Res " + result);
      print("Is PERI busy" + peri.busy + "name " + peri.name);

         // The id is added to connected before the disconnect request is sent, so it appears there
         // when onDisconnect runs.
         if(result=="NA")
            {
            if(!connected.Contains(peri.id))
            {
                connected.Add(peri.id);
            }
                instance.disconnect(peri.id);
                print("disconnect from LM_tryConnect 2");
            }
            else
            {
                // Clears busy and then calls handleQueue on the peripheral, which lets the next
                // command queued through writeData go out.
                peri.busy = false;
                Debug.Log(" Handle queue from LightsManager onConnect "+ peri.id);
                peri.handleQueue();
            }

      Debug.Log(" Busy State on Connect NA/AK _"+peri.busy);
    };
  }

  /// <summary>
  /// Searches the rows under layout for the LightItem_new whose id matches, and returns the first
  /// match.
  /// </summary>
  LightItem_new getLightItemFromLayout(string id)
  {
    LightItem_new l = new LightItem_new();
    foreach (Transform item in layout.transform) {
      if (item.GetComponent<LightItem_new>() != null) {
        if (item.GetComponent<LightItem_new>().id == id)
        {
          return item.GetComponent<LightItem_new>();
        }
      }
    }
    return l;
  }

  /// <summary>
  /// Accepts only names starting with the prefix and ids not yet in found, so repeated
  /// advertisements of the same light are queued only once per session.
  /// </summary>
  void onNewPeripheral(string name, string id, double rssi, float distance) {
    if (!found.Contains(id) && name.StartsWith("iSparkle")) {
      print("new peripheral: " + name + "(" + id + ") rssi: " + rssi + "  distance: " + distance);
      Debug.Log("found contains id or not " + found.Contains(id));
      if (found.Contains(id))
      {
        found.Remove(id);
      }
      found.Add(id);

      // Every new id starts as "not turned off by the user", so ReCheckForDevices may retry it.
      if (!userInteractedKeys.ContainsKey(id))
      {
        userInteractedKeys.Add(id, false);
      }
      queue.Enqueue(id);
    }
  }

  /// <summary>
  /// The dialog opens filled with the name passed in when the row was built. Saving updates
  /// PlayerPrefs through changeiSparkleName and also updates the row label.
  /// </summary>
  void clickHandlerEdit(Button b, string id, string name) {
    b.onClick.AddListener(delegate ()
            {
              editLightLayer.SetActive(true);
              lightNameEdit.text = name;

              // Clears earlier listeners first, because one save button is shared by every row;
              // without this step, one save would rename every light edited before.
              saveEditLight.onClick.RemoveAllListeners();
              saveEditLight.onClick.AddListener(delegate () {
                changeiSparkleName (id, lightNameEdit.text);
                b.transform.parent.GetComponent<LightItem_new>().name.text = lightNameEdit.text;
                editLightLayer.SetActive(false);

              });
            });
  }

    /// <summary>
    /// A tap disables the button and shows the pending mark until a connect or disconnect event
    /// resets them. Tapping a light that is not connected queues it; tapping a connected one
    /// disconnects it.
    /// </summary>
    void clickHandler(Button b, string id) {
    b.onClick.AddListener(delegate ()
            {
              print("click!");
              userInteraction = true;
              b.enabled = false;
              b.transform.GetChild(2).gameObject.SetActive(true);
      // The userInteractedKeys entry records the intent for ReCheckForDevices: false lets it
      // retry, and true keeps it from reconnecting a light the user turned off.
      if (!connected.Contains(id))
      {
        queue.Enqueue(id);
        userInteractedKeys[id] = false;
      }
      else
      {
        userInteractedKeys[id] = true;
        print("disconnect from LM_clickHandler");
        instance.disconnect(id);
      }
            });
  }


  /// <summary>
  /// Renames only lights that already have a saved name; for an id with no saved name, nothing is
  /// written.
  /// </summary>
  void changeiSparkleName(string id,string name)
  {
    string nameiSparkle = PlayerPrefs.GetString(id, "0");
    if(nameiSparkle!="0")
    {
      PlayerPrefs.SetString(id,name);
    }
  }

  /// <summary>
  /// Checks whether id is in the JSON list stored under "Connected" and returns false when that key
  /// is missing or empty.
  /// </summary>
  bool isConnected(string id) {
    print("CHECK IF CONNECTED");
    string save = PlayerPrefs.GetString("Connected");
    if(save != null && save!= string.Empty) {
      LightsData ld = JsonUtility.FromJson<LightsData>(save);
      print("CONNECTED JSON: " + save);
      List<string> lights = new List<string>();
      foreach (string l in ld.lights) {
        lights.Add(l);
      }
      if (lights.Contains(id))
        return true;
      else return false;
    }
    print("no data connected");
    return false;
  }

  /// <summary>
  /// Reads the JSON list under "Connected", appends id if needed, and writes the list back; if
  /// nothing is saved yet, it starts a list holding only id.
  /// </summary>
  void addConnected(string id) {
    print("ADD CONNECETD");
    string save = PlayerPrefs.GetString("Connected");
    if(save != null && save!= string.Empty) {
      print("THERE'S data");
      LightsData ld = JsonUtility.FromJson<LightsData>(save);
      List<string> lights = new List<string>();
      foreach (string l in ld.lights) {
        lights.Add(l);
      }
      // Appends only ids not yet saved, since removeConnected's List.Remove drops only one copy.
      if (!lights.Contains(id))
        lights.Add(id);
      ld.lights = lights.ToArray();
      save = JsonUtility.ToJson(ld);
      PlayerPrefs.SetString("Connected", save);
    }
    else {
      print("no data");
      List<string> lights = new List<string>();
      lights.Add(id);
      LightsData ld = new LightsData();
      ld.lights = lights.ToArray();
      save = JsonUtility.ToJson(ld);
      PlayerPrefs.SetString("Connected", save);
    }

  }

  /// <summary>
  /// Removes one copy of id from the saved "Connected" list; if nothing is saved, nothing changes.
  /// </summary>
  void removeConnected(string id) {
    print("REMOVE CONNECTED");

    string save = PlayerPrefs.GetString("Connected");
    if(save != null && save!= string.Empty) {
      LightsData ld = JsonUtility.FromJson<LightsData>(save);
      List<string> lights = new List<string>();

      foreach (string l in ld.lights) {
        lights.Add(l);
      }

      lights.Remove(id);
      ld.lights = lights.ToArray();
      save = JsonUtility.ToJson(ld);
      PlayerPrefs.SetString("Connected", save);
    } else {
      print("no data");
    }
  }

  /// <summary>
  /// Returns the prefixed group keys stored as JSON under "Groups", or an empty list when nothing
  /// is saved.
  /// </summary>
  List<string> loadGroups() {
    string save = PlayerPrefs.GetString("Groups");
    List<string> groups = new List<string>();

    if (save != null && save != string.Empty)
    {
      Groups gs = JsonUtility.FromJson<Groups>(save);
      foreach (string g in gs.groups)
      {
        groups.Add(g);
      }
    }
    return groups;
  }

  /// <summary>
  /// Reads the light ids of one group from the key formed by groupPrefix plus the bare group name;
  /// a group with no saved key yields an empty list.
  /// </summary>
  List<string> loadGroupLights(string groupName) {
    string save = PlayerPrefs.GetString(groupPrefix+groupName);
    List<string> lights = new List<string>();

    if(save != null && save!= string.Empty) {
      Group gl = JsonUtility.FromJson<Group>(save);
      foreach (string l in gl.lights) {
        lights.Add(l);
      }
    }
    return lights;
  }

  /* TABS */

  public void openTabLights() {
    // Child 0 of each tab button is the selection indicator and child 1 its label, coloured green
    // when selected and grey when not.
    tabLightsButton.transform.GetChild(0).gameObject.SetActive(true);
    tabGroupsButton.transform.GetChild(0).gameObject.SetActive(false);
    tabLightsButton.transform.GetChild(1).GetComponent<Text>().color = new Color(0.07450981f, 0.7764706f, 0.43137255f);
    tabGroupsButton.transform.GetChild(1).GetComponent<Text>().color = new Color(0.45490196f, 0.45490196f, 0.45490196f);
    tabGroups.SetActive(false);
  }

  /// <summary>
  /// Rebuilds the group rows every time the tab opens, so their connected marks match connected at
  /// that moment.
  /// </summary>
  public void openTabGroups() {
    tabLightsButton.transform.GetChild(0).gameObject.SetActive(false);
    tabGroupsButton.transform.GetChild(0).gameObject.SetActive(true);
    tabGroupsButton.transform.GetChild(1).GetComponent<Text>().color = new Color(0.07450981f, 0.7764706f, 0.43137255f);
    tabLightsButton.transform.GetChild(1).GetComponent<Text>().color = new Color(0.45490196f, 0.45490196f, 0.45490196f);
    tabGroups.SetActive(true);
    loadGroupsTab();
  }

  /// <summary>
  /// Destroys and recreates every group row from PlayerPrefs and wires three click handlers on each
  /// new row.
  /// </summary>
  void loadGroupsTab() {
    List<string> saved = loadGroups();

    cleanLayout(groupsLayout);

    if (saved.Count > 0) {
      noResults.gameObject.SetActive(false);
      foreach (string s in saved) {
        GameObject l = Instantiate(Resources.Load("Items/Group_Item_new")) as GameObject;
        l.transform.SetParent(groupsLayout.transform, false);
        // Splits once on the first underscore, so the saved key "GROUP_my_lights" yields the
        // display name "my_lights".
        string[] name = s.Split(new char[] { '_' }, 2);
        l.GetComponent<GroupItem_new>().name.text = name[1];


        List<string> lightsInGroup = loadGroupLights(name[1]);
        int connectedCount = 0;

        foreach (string id in lightsInGroup) {
          if (connected.Contains(id))
            connectedCount++;
        }
        // A group shows as connected when every member id is in connected. An empty group meets
        // this rule too, because 0 equals 0.
        if(connectedCount == lightsInGroup.Count)
        {
          l.GetComponent<GroupItem_new>().connect.transform.GetChild(1).gameObject.SetActive(true);
        }

        clickHandlerToggleGroupLightsList(l.GetComponent<GroupItem_new>());
        clickHandlerEditGroup(l.GetComponent<GroupItem_new>());
        clickHandlerConnectToGroup(l.GetComponent<GroupItem_new>());
      }

    } else {
      noResults.gameObject.SetActive(true);
      noResults.text = l._("No groups found. Click on 'NEW GROUP' to create a group.");
    }
  }

  /// <summary>
  /// Each tap toggles one group's list of lights. Opening it first closes every other group and
  /// then fills the list with rows for the member ids, showing their saved names.
  /// </summary>
  public void clickHandlerToggleGroupLightsList(GroupItem_new groupItem) {
    groupItem.open.onClick.AddListener(delegate ()
            {
                if (groupItem.open.transform.GetChild(1).gameObject.activeSelf) {
                    groupItem.open.transform.GetChild(1).gameObject.SetActive(false);
                    groupItem.open.transform.GetChild(0).gameObject.SetActive(true);
                    groupItem.lightsLayout.gameObject.SetActive(false);
                } else {
                    closeAllGroups();
                    groupItem.open.transform.GetChild(0).gameObject.SetActive(false);
                    groupItem.open.transform.GetChild(1).gameObject.SetActive(true);
                    groupItem.lightsLayout.gameObject.SetActive(true);

                    cleanLayout(groupItem.lightsLayout);
                    List<string> lightsInGroup = loadGroupLights(groupItem.name.text);
                    foreach (string light in lightsInGroup) {
                        GameObject l = Instantiate(Resources.Load("Items/LightItem_group")) as GameObject;
                        l.transform.SetParent(groupItem.lightsLayout.transform, false);
                        l.GetComponent<LightItem_group>().id = light;
                        string nameiSparkle = PlayerPrefs.GetString(light, "0");
                        if (nameiSparkle != "0")
                        {
                            l.GetComponent<LightItem_group>().name.text = nameiSparkle;
                        }
                        print("------------------ is connected: " + connected.Contains(light));
                    }

                }


            });
  }

  /// <summary>
  /// Collapses every group row: the open arrow is reset and each light list is hidden.
  /// </summary>
  void closeAllGroups() {
    foreach (Transform item in groupsLayout.transform) {
      if (item.GetComponent<GroupItem_new>() != null) {
        item.GetComponent<GroupItem_new>().open.transform.GetChild(1).gameObject.SetActive(false);
        item.GetComponent<GroupItem_new>().open.transform.GetChild(0).gameObject.SetActive(true);
        item.GetComponent<GroupItem_new>().lightsLayout.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// newGroup steers saveGroup into its create branch. The editor lists every light in listed,
  /// unchecked, with the delete button hidden.
  /// </summary>
  public void newGroupButton() {
    newGroup = true;
    editGroupLayer.SetActive(true);
    deleteGroupButton.gameObject.SetActive(false);
    groupNameEdit.text = string.Empty;

    cleanLayout(lightsEditGroupLayout);
    loadListedLights();
  }

  /// <summary>
  /// Destroy runs at the end of the frame, so the old children still count in childCount until
  /// then.
  /// </summary>
  void cleanLayout(Transform layout) {
    foreach (Transform item in layout) {
      Destroy(item.gameObject);
    }
  }

  /// <summary>
  /// Opens the editor in edit mode. Current members are listed first with their check shown, and
  /// the other listed lights follow unchecked.
  /// </summary>
  void clickHandlerEditGroup(GroupItem_new groupItem) {
    groupItem.edit.onClick.AddListener(delegate ()
            {
              newGroup = false;
              // currentGroup holds the bare name, as pressing delete sets it; saveGroup's edit
              // branch and deleteGroup add the prefix themselves.
              currentGroup = groupItem.name.text;
              editGroupLayer.SetActive(true);
              deleteGroupButton.gameObject.SetActive(true);
              groupNameEdit.text = groupItem.name.text;

              cleanLayout(lightsEditGroupLayout);
              // The group name is read back from the row label, so the label must match the stored
              // key without its prefix.
              List<string> lightsInGroup = loadGroupLights(groupItem.name.text);

              if (lightsInGroup.Count > 0)
              {
                foreach (string light in lightsInGroup)
                {
                  GameObject l = Instantiate(Resources.Load("Items/LightItem_group_edit")) as GameObject;
                  l.transform.SetParent(lightsEditGroupLayout.transform, false);
                  l.GetComponent<LightItem_group_edit>().id = light;
                  string nameiSparkle = PlayerPrefs.GetString(light, "0");
                  if (nameiSparkle != "0")
                  {
                    l.GetComponent<LightItem_group_edit>().name.text = nameiSparkle;
                  }
                  l.GetComponent<LightItem_group_edit>().check.transform.GetChild(1).gameObject.SetActive(true);
                }
              }

              // Listed lights that are not members are offered unchecked.
              if (listed.Count > 0)
              {
                foreach (string l in listed)
                {
                  if (!lightsInGroup.Contains(l))
                  {
                      GameObject ll = Instantiate(Resources.Load("Items/LightItem_group_edit")) as GameObject;
                      ll.transform.SetParent(lightsEditGroupLayout.transform, false);
                      ll.GetComponent<LightItem_group_edit>().id = l;
                      string nameiSparkle = PlayerPrefs.GetString(l, "0");
                      if (nameiSparkle != "0")
                      {
                          ll.GetComponent<LightItem_group_edit>().name.text = nameiSparkle;
                      }
                  }
                }
              }
              clickHandlerDeleteGroup(groupItem);
            });
  }

  /// <summary>
  /// Re-binds the single shared delete button to the group being edited; the confirmation dialog
  /// then calls deleteGroup.
  /// </summary>
  void clickHandlerDeleteGroup(GroupItem_new groupItem) {
    deleteGroupButton.onClick.RemoveAllListeners();
    deleteGroupButton.onClick.AddListener(delegate ()
            {
                confirm.gameObject.SetActive(true);
                confirm.message.text = l._("Are you sure you want to delete this group?");
                confirm.name.text = groupItem.name.text;
                currentGroup = groupItem.name.text;
        });
  }

    string currentGroup;

  public Confirm confirm;

  /// <summary>
  /// Removes the group's own key and its entry in the "Groups" list, closes both dialogs, and
  /// rebuilds the tab. A name that is in neither place still closes the dialogs.
  /// </summary>
  public void deleteGroup() {
    if (PlayerPrefs.GetString(groupPrefix + currentGroup, "0") != "0")
    {
            PlayerPrefs.DeleteKey(groupPrefix + currentGroup);
    }

    List<string> saved = loadGroups();
    Groups groupSaved = new Groups();

    if (saved.Contains(groupPrefix + currentGroup)) {
      saved.RemoveAt(saved.IndexOf(groupPrefix + currentGroup));
      groupSaved.groups = saved.ToArray();
      string group = JsonUtility.ToJson(groupSaved);
      PlayerPrefs.SetString("Groups", group);
    }

    confirm.gameObject.SetActive(false);
    editGroupLayer.SetActive(false);

    loadGroupsTab();
  }

  /// <summary>
  /// Adds one unchecked edit row for each listed light. A light with no saved name is named after
  /// the row count: the third row becomes "iSparkle 3".
  /// </summary>
  void loadListedLights() {
    if (listed.Count > 0) {
      foreach (string light in listed) {
        GameObject l = Instantiate(Resources.Load("Items/LightItem_group_edit")) as GameObject;
        l.transform.SetParent(lightsEditGroupLayout.transform, false);
        l.GetComponent<LightItem_group_edit>().id = light;
        string nameiSparkle = PlayerPrefs.GetString(light, "0");
        if(nameiSparkle != "0" && nameiSparkle != string.Empty)
        l.GetComponent<LightItem_group_edit>().name.text = nameiSparkle;
        else l.GetComponent<LightItem_group_edit>().name.text = "iSparkle "+ lightsEditGroupLayout.childCount;
      }
    }
  }

  /// <summary>
  /// Checked rows decide membership: any LightItem_group_edit whose check child 1 is active is
  /// saved in the group. An empty name shows the red message and saves nothing.
  /// </summary>
  public void saveGroup() {
    if(groupNameEdit.text == string.Empty) {
      message.transform.GetChild(0).GetComponent<Text>().text = l._("Please enter a group name");
      message.GetComponent<Image>().color = new Color(1, 0.3529412f, 0.37254903f, 0.8627451f);
      StartCoroutine(OpenMesage());

    } else {
    // Create mode writes the group's own key, then appends its prefixed key to the "Groups" list.
    if (newGroup) {
      Group g = new Group();
      List<string> l = new List<string>();

      foreach (Transform child in lightsEditGroupLayout) {
        if (child.GetComponent<LightItem_group_edit>() != null) {
          if (child.GetComponent<LightItem_group_edit>().check.transform.GetChild(1).gameObject.activeSelf) {
            l.Add(child.GetComponent<LightItem_group_edit>().id);
                    }
        }
      }

      g.lights = l.ToArray();
      string json = JsonUtility.ToJson(g);
      PlayerPrefs.SetString(groupPrefix + groupNameEdit.text, json);
      List<string> saved = loadGroups();
      Groups groups = new Groups();
      saved.Add(groupPrefix + groupNameEdit.text);
      groups.groups = saved.ToArray();
      json = JsonUtility.ToJson(groups);
      PlayerPrefs.SetString("Groups", json);

      editGroupLayer.SetActive(false);
      loadGroupsTab();
    }
                else
                {
                    Group g = new Group();
                    List<string> l = new List<string>();

                    foreach (Transform child in lightsEditGroupLayout)
                    {
                        if (child.GetComponent<LightItem_group_edit>() != null)
                        {
                            if (child.GetComponent<LightItem_group_edit>().check.transform.GetChild(1).gameObject.activeSelf)
                            {
                                l.Add(child.GetComponent<LightItem_group_edit>().id);
                            }
                        }
                    }
                    g.lights = l.ToArray();
                    string json = JsonUtility.ToJson(g);
                    // In edit mode a renamed group has no key under its new name yet, so the old
                    // key is deleted before the new one is written. If the name is kept, the
                    // existing key is simply overwritten.
                    if (PlayerPrefs.GetString(groupPrefix + groupNameEdit.text, "0") == "0")
                    {
                        PlayerPrefs.DeleteKey(groupPrefix + currentGroup);
                    }
                    PlayerPrefs.SetString(groupPrefix + groupNameEdit.text, json);
                    List<string> saved = loadGroups();
                    Groups groups = new Groups();
                    // The new name replaces the old one at the same index in "Groups", which keeps
                    // the group's position in the tab. If the name is unchanged, the list stays as
                    // it is.
                    if (!saved.Contains(groupPrefix + groupNameEdit.text))
                    {
                        saved[saved.IndexOf(groupPrefix + currentGroup)] = groupPrefix + groupNameEdit.text;
                        groups.groups = saved.ToArray();
                        json = JsonUtility.ToJson(groups);
                        PlayerPrefs.SetString("Groups", json);
                    }
                    editGroupLayer.SetActive(false);
                    loadGroupsTab();
                }
    }

  }

  /// <summary>
  /// Child 1 of the connect button shows that the group is connected, and child 2 is the busy
  /// indicator. The button stays disabled until the coroutine it starts has finished.
  /// </summary>
  void clickHandlerConnectToGroup(GroupItem_new groupItem) {
    groupItem.connect.onClick.AddListener(delegate ()
            {
              List<string> lightsInGroup = loadGroupLights(groupItem.name.text);
              groupItem.connect.transform.GetChild(2).gameObject.SetActive(true);
              groupItem.connect.enabled = false;

              // A tap on a group shown as connected disconnects it; any other tap connects it.
              if(groupItem.connect.transform.GetChild(1).gameObject.activeSelf) {
                StartCoroutine(disconnectFromGroup(lightsInGroup, groupItem));
              }
              else {
                StartCoroutine(connectToGroup(lightsInGroup, groupItem));
              }
            });
  }

  /// <summary>
  /// Queues each member that is not yet connected and sets userInteraction so that read-ready
  /// commits it. The row is marked connected at once, before any queued connect completes.
  /// </summary>
  IEnumerator connectToGroup(List<string> lights, GroupItem_new groupItem) {
    foreach (string item in lights) {
      if (!connected.Contains(item))
      {
        userInteraction = true;
        queue.Enqueue(item);
      }
      // Yielding a zero wait spreads the enqueues over frames instead of doing them all in one.
      yield return new WaitForSeconds(0f);
    }

    groupItem.connect.transform.GetChild(2).gameObject.SetActive(false);
    groupItem.connect.transform.GetChild(1).gameObject.SetActive(true);
    groupItem.connect.enabled = true;
  }

  /// <summary>
  /// Disconnects every member, including those not in connected, and waits 1 second between
  /// requests; a group of 4 therefore takes about 4 seconds before the button works again.
  /// </summary>
  IEnumerator disconnectFromGroup(List<string> lights, GroupItem_new groupItem) {
    foreach (string item in lights) {
      userInteraction = true;
      print("disconnect from LM_disconnectFromGroup");
      instance.disconnect(item);
      yield return new WaitForSeconds(1);
    }

    groupItem.connect.transform.GetChild(2).gameObject.SetActive(false);
    groupItem.connect.transform.GetChild(1).gameObject.SetActive(false);
    groupItem.connect.enabled = true;
  }

  /* END TABS */

  /******* MESSAGE ********/

  public void openMessage() {
    StartCoroutine(OpenMesage());
  }

  /// <summary>
  /// Slides the message to (0, 75), keeps it there for 2 seconds, then starts CloseMessage.
  /// </summary>
  IEnumerator OpenMesage() {
    float timeSinceStarted = 0f;
    while (true) {
      timeSinceStarted += speed * Time.deltaTime;
      // The interpolation starts from the current position with a factor that grows by speed *
      // deltaTime each frame, so the motion eases in. Once the factor reaches 1, the message lands
      // on the target.
      message.anchoredPosition = Vector2.Lerp(message.anchoredPosition, new Vector2(0, 75f), timeSinceStarted);
      // Stopping within 0.1 units rather than on exact equality lets the loop end despite float
      // rounding.
      if (Vector2.Distance(message.anchoredPosition, new Vector2(0, 75f)) <= 0.1f) {
        yield return new WaitForSeconds(2);
        StartCoroutine(CloseMessage());
        break;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Slides the message back to the anchored origin, easing in the same way as OpenMesage.
  /// </summary>
  IEnumerator CloseMessage() {
    float timeSinceStarted = 0f;
    while (true) {
      timeSinceStarted += speed * Time.deltaTime;
      message.anchoredPosition = Vector3.Lerp(message.anchoredPosition, Vector2.zero, timeSinceStarted);
      if (Vector2.Distance(message.anchoredPosition, Vector2.zero) <= 0.1f) {
        break;
      }
      yield return null;
    }
  }


  /******* end MESSAGE ********/


  /* DEVICE PANEL */

  public void openDevicesPanel() {
    // The active icon tells which way the panel will move: if the up icon is visible the panel is
    // closed and this opens it, and otherwise it closes it.
    if (upIcon.activeSelf) {
      StartCoroutine(Open());
    }
    else {
      StartCoroutine(Close());
    }
  }

  public void closeDevicesPanel() {
    StartCoroutine(Close());
  }

  /// <summary>
  /// Slides the panel to the anchored origin and swaps the icons; when it arrives, it selects the
  /// lights tab.
  /// </summary>
  IEnumerator Open() {
    upIcon.SetActive(false);
    downIcon.SetActive(true);
    float timeSinceStarted = 0f;
    while (true) {
      timeSinceStarted += speed * Time.deltaTime;
      devicesPanel.anchoredPosition = Vector2.Lerp(devicesPanel.anchoredPosition, Vector2.zero, timeSinceStarted);
      if (Vector2.Distance(devicesPanel.anchoredPosition, Vector2.zero) <= 0.1f) {
        openTabLights();
        break;
      }
      yield return null;
    }
  }

  IEnumerator Close() {
    upIcon.SetActive(true);
    downIcon.SetActive(false);
    // The closed position leaves 80 units of the panel visible: a panel 600 high ends at y = -520.
    Vector2 closedPosition = new Vector2(0, -devicesPanel.rect.height + 80);
    float timeSinceStarted = 0f;
    while (true) {
      timeSinceStarted += speed * Time.deltaTime;
      devicesPanel.anchoredPosition = Vector3.Lerp(devicesPanel.anchoredPosition, closedPosition, timeSinceStarted);
      if (Vector2.Distance(devicesPanel.anchoredPosition, closedPosition) <= 0.1f) {
        break;
      }
      yield return null;
    }
  }

  // EDIT PANEL
  public void closeEdit() {
    inputText.text = string.Empty;
    panelEdit.SetActive(false);
  }

  /// <summary>
  /// Sends the commands for selectedPattern to every id in connected, then ends each light's
  /// sequence with the all-zero command. A value outside 0 to 7 sends only that final command.
  /// </summary>
  public void setPattern() {
    foreach(string id in connected)
    {
      switch (selectedPattern)
        {
            case 0:
                sendPattern(id, ledChannel.ToString(), "1", 100, 3, 10, 3);
                break;
            case 1:
                sendPattern(id, ledChannel.ToString(), "2", 100, 10, 20, 10);
                break;
            case 2:
                // The brightness is floored for both levels: 57.8 becomes 57, which sendPattern
                // turns into the level "05".
                sendPattern(id, ledChannel.ToString(), "1", (uint)Math.Floor(brightness), 10, (uint)Math.Floor(brightness), 10);
                break;
            case 3:
                sendPattern(id, "1", "1", 100, 3, 10, 3);
                sendPattern(id, "0", "1", 100, 3, 10, 3);
                break;
            case 4:
                sendPattern(id, "1", "2", 100, 10, 0, 5);
                sendPattern(id, "0", "2", 100, 10, 0, 5);
                break;
            case 5:
                sendPattern(id, ledChannel.ToString(), "2", 100, 10, 20, 10);
                sendPattern(id, ledChannel.ToString(), "1", (uint)Math.Floor(brightness), 10, (uint)Math.Floor(brightness), 10);
                sendPattern(id, "1", "1", 100, 5, 10, 5);
                sendPattern(id, "0", "1", 100, 5, 10, 5);
                sendPattern(id, "1", "2", 100, 10, 0, 5);
                sendPattern(id, "0", "2", 100, 10, 0, 5);
                sendPattern(id, ledChannel.ToString(), "1", 100, 2, 0, 2);
                sendPattern(id, ledChannel.ToString(), "1", 100, 3, 10, 3);
                sendPattern(id, "1", "1", 100, 10, 0, 2);
                sendPattern(id, "0", "1", 100, 10, 0, 2);

                break;
            case 6:
                sendPattern(id, ledChannel.ToString(), "1", 100, 2, 0, 2);
                break;
            case 7:
                sendPattern(id, "1", "1", 100, 2, 0, 2);
                sendPattern(id, "0", "1", 100, 2, 0, 2);
                break;
            default:

                break;
        }
        // This 15-character command has the same length as every message sendPattern builds.
        sendCommands(id, "PT0000000000000");
    }
  }

  /// <summary>
  /// Requires id to be a key in lightsToWrite, since the indexer throws otherwise. The write goes
  /// to the service and characteristic stored on that peripheral in onCharacteristicReadReady.
  /// </summary>
  public void sendCommands(string id, string command) {

    Debug.Log ("in LM send commands  ID" + id);
    Debug.Log ("in LM send commands  command" + command);

    var p = lightsToWrite[id];
    Debug.Log ("in LM send commmands peri id " + p.id);
    Debug.Log ("in LM send commmands peri com count " + p.commands.Count);
    Debug.Log("in LM send commands  peri busy" + p.busy);

    p.writeData(p.service, p.characteristic, command);

  }

  /// <summary>
  /// Builds a fixed-width 15-character command. For example, channel "1", pattern "1", 100, 3, 10,
  /// 3 gives the levels 10 and 01 and the durations 003, producing "PT1111000301003".
  /// </summary>
  public void sendPattern(string id, string ledChannel, string pattern, uint highBrightnessPercentage,
  uint durationHighBrightness, uint lowBrightnessPercentage, uint durationLowBrightness)
  {
      string msg = "PT1";

      //  add  led channel
      msg += ledChannel;

      //  add pattern
      msg += pattern;

      //  add highBrightnessPercentage
      highBrightnessPercentage = highBrightnessPercentage / 10;
      // Integer division turns a percentage into a level from 0 to 10, and the cap holds it there:
      // 95 becomes 9 and 250 becomes 10, so it always fits in two digits.
      highBrightnessPercentage = highBrightnessPercentage > 10 ? 10 : highBrightnessPercentage;
      msg += intToLeadingZerosString((int)highBrightnessPercentage, 2);

      //  add durationHighBrightness
      durationHighBrightness = durationHighBrightness > 999 ? 999 : durationHighBrightness;
      // Capping at 999 keeps the field at three digits, because PadLeft only adds zeros and never
      // shortens: 3 becomes "003".
      msg += intToLeadingZerosString((int)durationHighBrightness, 3);

      //  add lowBrightnessPercentage
      lowBrightnessPercentage = lowBrightnessPercentage / 10;
      lowBrightnessPercentage = lowBrightnessPercentage > 10 ? 10 : lowBrightnessPercentage;
      msg += intToLeadingZerosString((int)lowBrightnessPercentage, 2);

      //  add durationLowBrightness
      durationLowBrightness = durationLowBrightness > 999 ? 999 : durationLowBrightness;
      msg += intToLeadingZerosString((int)durationLowBrightness, 3);

      //  send message

      sendCommands(id, msg);

  }

  /// <summary>
  /// Pads with leading zeros up to lengthString, so 7 with a length of 2 becomes "07". A longer
  /// number is returned unchanged.
  /// </summary>
  private string intToLeadingZerosString(int number, int lengthString)
  {
      return number.ToString().PadLeft(lengthString, '0');
  }

    public GameObject m_restartPopUp;
    public Text m_restartText;

  /// <summary>
  /// If child 1 of the button, the connected mark, is active, this disconnects all lights.
  /// Otherwise it queues every listed light that is not yet connected, and shows the mark right
  /// away.
  /// </summary>
  public void toggleAllLights() {
    toggleAllLightsButton.enabled = false;
    toggleAllLightsButton.transform.GetChild(2).gameObject.SetActive(true);
    if (toggleAllLightsButton.transform.GetChild(1).gameObject.activeSelf) {
      StartCoroutine(disconnectAll());
    } else {
      foreach (string light in listed) {
        if (!connected.Contains(light))
        {
          userInteraction = true;
          queue.Enqueue(light);
        }
      }
      toggleAllLightsButton.transform.GetChild(2).gameObject.SetActive(false);
      toggleAllLightsButton.transform.GetChild(1).gameObject.SetActive(true);
      toggleAllLightsButton.enabled = true;
    }
  }

  /// <summary>
  /// Disconnects only connected listed lights, but waits 1 second after every listed id, including
  /// the ones it skips.
  /// </summary>
  IEnumerator disconnectAll() {
    foreach (string x in listed) {
      if (connected.Contains(x))
      {
        userInteraction = true;
        print("disconnect from LM_disconnectAll");
        instance.disconnect(x);
      }
      yield return new WaitForSeconds(1);
    }

    toggleAllLightsButton.transform.GetChild(2).gameObject.SetActive(false);
    toggleAllLightsButton.transform.GetChild(1).gameObject.SetActive(false);
    toggleAllLightsButton.enabled = true;
  }

  Wrapper wrapper;

  /// <summary>
  /// The JSON shape stored under "Connected": one array of light ids.
  /// </summary>
  [Serializable]
  public class LightsData {
    public string[] lights;
  }

  [Serializable]
  public class LightObject {
    public string name;
    public string addresses;
    public bool connected;
  }

  [Serializable]
  public class iSparkle {
    public string name;
    public string id;
    public bool connected;
  }

  [Serializable]
  public class iSparkles {
    public Dictionary<string, iSparkle> lights;
  }

  [Serializable]
  public class Wrapper {
    public iSparkles[] iSparkles;
  }

  /// <summary>
  /// Links a light id's live peripheral, set at read-ready, to its row's check object, set when the
  /// row is built; either one may be missing until its step has run.
  /// </summary>
  public class PeripheralLine {
    public Peripheral peripheral;
    public GameObject check;
  }

  /// <summary>
  /// The JSON shape stored under each prefixed group key: the ids of its member lights.
  /// </summary>
  [Serializable]
  public class Group {
    public string[] lights;
  }

  /// <summary>
  /// The JSON shape stored under "Groups": the prefixed keys of all groups, in display order.
  /// </summary>
  [Serializable]
  public class Groups {
    public string[] groups;
  }

  // dictionary all lights
  public Dictionary<string, PeripheralLine> peripherals;

  public GameObject peripheralLine;

  /// <summary>
  /// Keyed by light id; onDisconnect and onBluetoothOff use its check objects to reset row marks.
  /// </summary>
  public Dictionary<string, PeripheralLine> lights;

  public Dictionary<string, PeripheralLine> blackList;

  /// <summary>
  /// Holds only lights committed at read-ready, each carrying its write service and characteristic;
  /// sendCommands can write only to ids found here.
  /// </summary>
  public Dictionary<string, Peripheral> lightsToWrite;

  // try to connect queue
  Queue<string> queue;

  public GameObject editLightLayer;

  public InputField lightNameEdit;

  public Button saveEditLight;

  // devices counter
  List<string> found;

  /// <summary>
  /// Ids counted as connected: they feed the counter, the group marks and setPattern. listed holds
  /// ids that have a row, and found holds ids seen during scanning.
  /// </summary>
  public List<string> connected; // lights connected
  List<string> listed; //iSparkles found

  public int ledChannel = 1;

  public float brightness = 100;

  public Text noResults;

  public Transform groupsLayout;

  public GameObject editGroupLayer;

  public InputField groupNameEdit;

  public Button deleteGroupButton;

  public Button saveEditGroup;

  public Transform lightsEditGroupLayout;

  public GameObject upIcon;
  public GameObject downIcon;

  public Text lightsConnected;

  public Button toggleAllLightsButton;

  /// <summary>
  /// One flag shared by all lights: taps and group or all-lights actions set it, and the next
  /// read-ready or listed disconnect consumes it.
  /// </summary>
  public  bool userInteraction;

  /// <summary>
  /// Its presence during characteristic discovery triggers receiveData; its read-ready event is the
  /// step that commits a light.
  /// </summary>
  string readCharacteristic = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";
  string writeCharacteristic = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E";
  /// <summary>
  /// The service that a peripheral must advertise to be accepted (unless its name matches the
  /// literal in onConnect); it is also stored on each writable peripheral.
  /// </summary>
  string idService = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E";


  static EmptyDelegate cv;
}
