/*
 * Runs the same eight-second countdown on the check button's third child as the group row, but on
 * expiry asks the Bluetooth library to disconnect this item's id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

public class LightItem_new : MonoBehaviour {
	
	public Text name ;
	public string address;
	public Button check;
	public Button edit;
	public string id;

	private bool startTimer;
	private float timeLeft;
	
	// Use this for initialization
	void Start () {
		this.timeLeft = 8f;
	}
	
	// Update is called once per frame
	void Update () {

		if (check.transform.GetChild (2).gameObject.activeSelf) {
						this.startTimer = true;
				}
		else {
			this.startTimer = false;
			this.timeLeft = 8f;
		}
		if (this.startTimer) {
			this.timeLeft -= Time.deltaTime;
			if(this.timeLeft < 0){
				this.startTimer = false;
				this.timeLeft = 8f;
				check.transform.GetChild(2).gameObject.SetActive (false);
				this.check.enabled = true;

				// The disconnect happens only when the second child is hidden, and it is marked as
				// user interaction first.
				if (!check.transform.GetChild(1).gameObject.activeSelf) {
					UnityEngine.Debug.Log ("Disconnect from Update of self script");
					LightsManager.Instance.userInteraction = true;
				    LibBluetooth.instance.disconnect(id);

			}


			}
		}
	}

}
