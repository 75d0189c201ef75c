using System;
using UnityEngine;

/// <summary>
/// Settings kept across runs in PlayerPrefs.
/// </summary>
public class StoreData : MonoBehaviour {

	/// <summary>
	/// The two timers last saved on the patterns screen, or null before the first save.
	/// </summary>
	public PatternsTimer PatternsTimer {
		get {
			string json = PlayerPrefs.GetString ("PatternsTimer");
			return json == string.Empty ? null : JsonUtility.FromJson<PatternsTimer> (json);
		}
		set {
			PlayerPrefs.SetString ("PatternsTimer", JsonUtility.ToJson (value));
		}
	}
}

[Serializable]
public class PatternsTimer {
	public int T1_On_Hrs, T1_On_Mins, T1_Off_Hrs, T1_Off_Mins;
	public int T2_On_Hrs, T2_On_Mins, T2_Off_Hrs, T2_Off_Mins;
}
