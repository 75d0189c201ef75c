using Fabric.Crashlytics;
using UnityEngine;

public class TestMusic : MonoBehaviour
{

	// Use this for initialization
	void Start () {
		// Start calls Crashlytics.Crash, so any scene holding this component crashes on load.
		Crashlytics.Crash();
	}

}
