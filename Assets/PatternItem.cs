using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PatternItem : MonoBehaviour {
	public Text title;
	/// <summary>
	/// Untyped ArrayList, so elements must be cast when read.
	/// </summary>
	public System.Collections.ArrayList pattern;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	

}
