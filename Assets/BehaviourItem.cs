using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A behaviour row of the new pattern popup, with the values that savePattern stores.
/// </summary>
public class BehaviourItem : MonoBehaviour {
	public Text title;
	public int lightsType;
	public int patternType;
	public int hightBrightnessPercentage;
	public int hightBrightnessDuration;
	public int lowBrightnessPercentage;
	public int lowBrightnessDuration;
}
