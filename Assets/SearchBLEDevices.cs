/*
 * Device selection screen. Start clears the selection and calls scanDevices. That empties the
 * LightsManager device list, destroys existing DeviceItem rows, resets the counter and schedules
 * cicleScan every 8 seconds after an 8-second delay. Update spins both status circles each frame
 * and shows the connect button only while selectedDeviceList has entries. connectAllDevices opens
 * a DeviceView and gives its Device component the selected list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class SearchBLEDevices : All2D.All2DView {

    public GameObject deviceButton;
    public Transform content;

    public RectTransform statusCircleImage;
    public RectTransform statusCircleImageConnected;

    public Text connectedDevices;

    public Text devicesCounterText;
    private int devicesCounter;

    float yOffset;
    /// <summary>
    /// Z rotation applied every frame; -1 turns both circles one degree per frame, so the speed
    /// depends on frame rate.
    /// </summary>
    float degrees = -1;

    public List<string> selectedDeviceList;

    bool setUpFinished;

    public GameObject layout;

    public GameObject groupButton;
    public GameObject connectButton;

    public GameObject popupGroup;
    public InputField groupName;

    int counter;

    // Use this for initialization
    public override void Start () {

        base.Start();
        selectedDeviceList = new List<string>();
        counter = 0;

        scanDevices();
    }

    ///
    /// DEVISE DETECTING STUFF
    /// 


    public void scanDevices() {

        SideMenu.Instance.viewTitle.text = "Devices";

        LightsManager.Instance.DeviceList.Clear();

        print("Searching devices");

        // Only children with a DeviceItem are destroyed, so other layout children stay; Destroy
        // takes effect at the end of the frame.
        foreach (Transform child in layout.transform)
        {
            if (child.GetComponent<DeviceItem>() != null)
                Destroy(child.gameObject);
        }

        devicesCounter = 0;
        devicesCounterText.text = devicesCounter.ToString();
        // InvokeRepeating finds the method by its name string, so renaming cicleScan without
        // updating this string breaks the repeat.
        InvokeRepeating("cicleScan", 8, 8);
    }

    void cicleScan()
    { 

    }

    void OnDestroy()
    {
    }

    void LibLights_onNewBluetoothDevice (string name, string address)
    {
        print("OnNewBluetoothDevice: "+name +","+ address);
    }

    /// <summary>
    /// Returns true if any DeviceItem row already holds this address, compared with case-sensitive
    /// string equality.
    /// </summary>
    bool isInLayout(string address) {
        foreach (Transform child in layout.transform)
        {
            if (child.GetComponent<DeviceItem>() != null && child.GetComponent<DeviceItem>().address.Equals(address))
            {
                return true;
            }
        }
        return false;
    }


    IEnumerator wait(float seconds)
    {
        // Delays only code that itself yields on this coroutine.
        yield return new WaitForSeconds(seconds);
    }

    void clickHandler(GameObject b, string address)
    {
        b.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
        {
            print("click!");
        });
    }

    public void goBack(string previousViewTitle)
    {
        // Unlike the other views, this one leaves the title unchanged when returning to the menu.
        if (gameObject.transform.parent.name.Equals("ViewManager"))
        {
            SideMenu.Instance.viewManager.CreateView("MenuView", SideMenu.Instance.viewManager);
        }
        else {
            SideMenu.Instance.viewTitle.text = string.Empty;
            SideMenu.Instance.clearMenu();
        }

        unsubscribe();

        Delete();
    }

    // Update is called once per frame
    public override void Update () {
        base.Update();

        statusCircleImage.transform.Rotate(new Vector3(0, 0, degrees));
        statusCircleImageConnected.transform.Rotate(new Vector3(0, 0, degrees));

        if (selectedDeviceList.Count > 0)
        {
            connectButton.SetActive(true);
        }
        else
        {
            connectButton.SetActive(false);
        }
    }

    public void connectAllDevices()
    {
        var view = CreateView("DeviceView", this, true);
        // The list is assigned by reference, so the device view and this view share one list
        // object.
        view.GetComponent<Device>().DeviceList = selectedDeviceList;
    }

    public void showGroupPopup()
    {
        popupGroup.SetActive(true);
        // The name field is emptied every time the popup opens, so no earlier entry is shown.
        groupName.text = string.Empty;
    }

    public void createGroup()
    {}

    public void unsubscribe() {
    }

    public void openView(string name)
    {
        CreateView(name, this, true);
    }

}
