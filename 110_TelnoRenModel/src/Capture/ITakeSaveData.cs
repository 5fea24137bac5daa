/*
 * Three disposable implementations of ITakeSerializedData: one that wraps a required file, one
 * that is empty, and one that carries only a camera name.
 */
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Capture;

public class TakeSerializedDataFile(FileInfo file) : ITakeSerializedData, IDisposable
{
	#region Readable Properties

	/// <summary>
	/// Passing a null file throws ArgumentNullException when the object is constructed.
	/// </summary>
	public FileInfo File { get; } = file ?? throw new ArgumentNullException(nameof(file));

	#endregion

	#region IDisposable

	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
		}
		finally
		{
			_isDisposed = true;
		}
	}

	#endregion

	#region Fields

	private bool _isDisposed;

	#endregion
}

public sealed class TakeSerializedDataEmpty : ITakeSerializedData, IDisposable
{
	public void Dispose()
	{ }
}

public sealed class TakeSerializedDataNoVideo(string cameraName) : ITakeSerializedData, IDisposable
{
	#region Readable Properties

	public string CameraName { get; } = cameraName;

	#endregion

	public void Dispose()
	{ }
}
