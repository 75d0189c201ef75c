using UnityEngine;

/// <summary>
/// One component of type T for the whole app, on its own object, made on first use.
/// </summary>
public class GenericSingleton<T> where T : Component {

	static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject (typeof(T).Name);
				Object.DontDestroyOnLoad (go);
				instance = go.AddComponent<T> ();
			}
			return instance;
		}
	}
}
