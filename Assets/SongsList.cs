using UnityEngine;
using System.Collections.Generic;
using static LibBluetooth;

public class SongsList : MonoBehaviour {

	private List<LibMusic.Song> songsList;

	// Use this for initialization
	void Start () {
		// Start only logs, and Update does nothing.
		Debug.Log ("Inside Songlist Start");
	}

	// Update is called once per frame
	void Update () {

	}
}
