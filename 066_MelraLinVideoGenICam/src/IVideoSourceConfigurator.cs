namespace MelraLin.MotionCatalyst.DomainModel.Video;

/// <summary>
/// Settings access of a video source, as handed out by GetConfig(); callers cast it to the
/// configurator interface of the camera kind (GenICam, DirectShow, Prosilica...).
/// </summary>
public interface IVideoSourceConfigurator
{
}
