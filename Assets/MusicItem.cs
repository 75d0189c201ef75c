using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a row's title and artwork; Start and Update do nothing.
/// </summary>
public class MusicItem : MonoBehaviour {
		public Text title;
		public Image songArt;

		// Use this for initialization
		void Start () {

		}
	
		// Update is called once per frame
		void Update () {
	
		}



}
