using UnityEngine;
using UnityEngine.UI;

namespace All2D
{
	public enum ALL2D_ANIMATION_TYPE
	{
		ONCE,
		LOOP,
		PINGPONG,
		PINGPONG_LOOP
	}

	public enum ALL2D_CURVE
	{
		LINEAR,
		EASEINQUAD, 
		EASEOUTQUAD, 
		EASEINOUTQUAD, 
		EASEINCUBIC,
		EASEOUTCUBIC, 
		EASEINOUTCUBIC, 
		EASEINQUART, 
		EASEOUTQUART, 
		EASEINOUTQUART,
		EASEINQUINT, 
		EASEOUTQUINT, 
		EASEINOUTQUINT, 
		EASEINSINE, 
		EASEOUTSINE, 
		EASEINOUTSINE,
		EASEINEXPO, 
		EASEOUTEXPO, 
		EASEINOUTEXPO, 
		EASEINCIRC, 
		EASEOUTCIRC, 
		EASEINOUTCIRC
	}

	public delegate void EndDelegate ();
	/// <summary>
	/// Delta, TimePosition and Repeat are passed on each animation tick.
	/// </summary>
	public delegate void TickDelegate (float Delta, float TimePosition, int Repeat);

	/// <summary>
	/// These values are set explicitly because Unity serializes enum fields by number; changing
	/// them would remap choices saved in the inspector.
	/// </summary>
	public enum OPENVIEW_MODES {
		HIDE_CURRENT = 0,
		DESTROY_CURRENT = 1,
		SHOW_BOTH = 2,
		OPEN_URL = 3
	}

	/// <summary>
	/// Base of every screen: texts go through _, views are made from the layouts in Views/ and placed under
	/// their parent, which stays as it is, and Delete removes the view.
	/// </summary>
	public class All2DView : MonoBehaviour
	{
		public virtual void Start () {
		}

		public virtual void Update () {
		}

		public virtual void OnBackAction () {
		}

		/// <summary>
		/// The key is the default wording; no translations ship, so it is returned as it is.
		/// </summary>
		public string _ (string key) {
			return key;
		}

		public void Delete () {
			Destroy (gameObject);
		}

		public All2DView CreateView (string name, All2DView parent, bool keepParent = true) {
			GameObject view = (GameObject) Instantiate (Resources.Load ("Views/" + name));
			view.name = name;
			view.transform.SetParent (parent.transform, false);
			return view.GetComponent<All2DView> ();
		}
	}
}


namespace com.pritarix.unity.messagebox
{
	public enum MessageBoxType
	{
		OK,
		YES_NO,
		LATER_OKAY,
	}

	public enum MessageBoxEventType{ 
		YES, 
		OK, 
		NO
	} ;

	public delegate void MessageBoxEventHandler(MessageBoxEventType messageBoxEventType);
}
