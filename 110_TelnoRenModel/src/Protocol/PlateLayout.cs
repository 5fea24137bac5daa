/*
 * Empty class with a public parameterless constructor; it holds no data or behavior.
 */
namespace TelnoRen.Model.Protocol
{
	public class PlateLayout
	{
		public PlateLayout()
		{
		}
	}
}
