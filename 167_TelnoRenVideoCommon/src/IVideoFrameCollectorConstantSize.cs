namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A frame collector whose ring buffer slots can all be given one fixed size, for a camera
	/// whose frames all have the same size.
	/// </summary>
	public interface IVideoFrameCollectorConstantSize : IVideoFrameCollector
	{
		/// <summary>
		/// Every slot handed out from now on has exactly bufferSize bytes.
		/// </summary>
		void SetConstantSizeBuffers(uint bufferSize);
	}
}
