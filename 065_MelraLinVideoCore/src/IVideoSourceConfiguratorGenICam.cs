/*
 * Extends a source configurator with reset, user-settings load and save-to-camera steps, and
 * observes GenICam nodes looked up by one or more setting names.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.GenICam;

namespace MelraLin.Video.Core;

public interface IVideoSourceConfiguratorGenICam : IVideoSourceConfigurator
{
    void ResetSettings ();

    void LoadUserSettings ();

    void SaveToCamera ();

    IObservable<T> GetSetting<T> (params string[] settingNames) where T : class, IGenICamNode;
}
