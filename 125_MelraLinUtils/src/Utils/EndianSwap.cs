/*
 * Reverses the byte order of 16-bit and 32-bit unsigned integers with masks and shifts; for
 * example, 0x1234 becomes 0x3412.
 */
namespace MelraLin.Utils.Utils
{
	public static class EndianSwap
	{
		public static ushort SwapUInt16(ushort inValue)
		{
			return (ushort)(((inValue & 0xff00) >> 8) |
						  ((inValue & 0x00ff) << 8));
		}

		public static uint SwapUInt32(uint inValue)
		{
			return ((inValue & 0xff000000) >> 24) |
				   ((inValue & 0x00ff0000) >> 8) |
				   ((inValue & 0x0000ff00) << 8) |
				   ((inValue & 0x000000ff) << 24);
		}
	}
}
