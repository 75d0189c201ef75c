/*
 * Holds one editable light row's name, id and check button, with toggleCheck flipping the button's
 * second child between shown and hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightItem_group_edit : MonoBehaviour {
	
	public Text name ;
	public string id;
	public Button check;
	public GameObject OnCheck;
	
	// Use this for initialization
	void Start () {
		
	}
	
	
	
	
	public void toggleCheck(){
		if (this.check.transform.GetChild (1).gameObject.activeSelf)
			this.check.transform.GetChild (1).gameObject.SetActive (false);
		else {
			this.check.transform.GetChild (1).gameObject.SetActive (true);
		}
		
	}

}
