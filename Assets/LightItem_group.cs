/*
 * Shows one light row whose check button's third child, while active, runs an eight-second
 * countdown that then hides it and re-enables the button, while toggleCheck flips the second
 * child.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightItem_group : MonoBehaviour {
	public Text name ;
	public string id;
	public Button check;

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
			// Any frame with the third child hidden resets the countdown, so each new showing
			// starts from eight seconds.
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
			}
		}
	}

	public void toggleCheck(){
		if (this.check.transform.GetChild (1).gameObject.activeSelf)
			this.check.transform.GetChild (1).gameObject.SetActive (false);
		else {
			this.check.transform.GetChild (1).gameObject.SetActive (true);
		}

	}


}
