namespace All2D
{
	/// <summary>
	/// The view on the object named ViewManager; views opened from the menu are placed under it.
	/// </summary>
	public class All2DViewManager : All2DView {
	}
}
