namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// Picks the screen-capture pipeline (from the settings at the time of the call).
/// </summary>
public interface IScreenCaptureServiceFactoryFactory
{
    IScreenCaptureServiceFactory Create();
}
