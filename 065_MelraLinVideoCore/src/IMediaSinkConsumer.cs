namespace MelraLin.Video.Core
{
	/// <summary>
	/// Receiver of the frames a video sink hands on: the sink pushes each new frame to its
	/// presenter.
	/// </summary>
	public interface IMediaSinkConsumer
	{
		IVideoPresenter VideoPresenter { get; }
	}
}
