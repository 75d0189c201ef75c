namespace All2D
{
	/// <summary>
	/// The view on the object named ViewManager, which holds the menu.
	/// </summary>
	public class All2DViewManager : All2DView {
	}
}
