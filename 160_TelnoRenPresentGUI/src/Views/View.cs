/*
 * Four view layouts, Single through Quadruple, numbered 0 to 3.
 */
namespace TelnoRen.Present.GUI.Views
{
	public enum View
	{
		Single = 0,
		Dual = 1,
		Triple = 2,
		Quadruple = 3,
	}
}
