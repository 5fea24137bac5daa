/*
 * Converts the library's Point to System.Drawing.Point by copying X and Y.
 */
using MelraLin.Utils.Types;
using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions
{
	[PublicAPI]
	public static class PointExtensions
	{
		public static System.Drawing.Point ToDrawingPoint(this Point point)
		{
			return new System.Drawing.Point(point.X, point.Y);
		}
	}
}
