using System.Xml.Serialization;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Mutable width and height pair with public setters so XmlSerializer can read and write it; it
	/// converts implicitly to and from the MelraLin Size.
	/// </summary>
	public struct Size
	{
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; set; }
		public int Height { get; set; }

		public static implicit operator MelraLin.Utils.Types.Size(Size s) =>
			new(s.Width, s.Height);

		public static implicit operator Size(MelraLin.Utils.Types.Size s) =>
			new(s.Width, s.Height);
	}
}
