using MelraLin.MotionCatalyst.DomainModel.Video;
using System;

namespace MelraLin.Video.GenICam;

/// <summary>
/// Camera configurator that exposes settings as GenICam nodes, looked up by any of several names so
/// different camera models can be served with one call.
/// </summary>
public interface IVideoSourceConfiguratorGenICam : IVideoSourceConfigurator
{
    /// <summary>
    /// Get the setting node with one of the given names
    /// </summary>
    IObservable<T> GetSetting<T>(params string[] settingNames) where T : class, IGenICamNode;

    /// <summary>
    /// Load User Settings
    /// </summary>
    void LoadUserSettings();

    /// <summary>
    /// Reset settings to default (like white balance to auto)
    /// </summary>
    public void ResetSettings();

    /// <summary>
    /// Save settings to the camera
    /// </summary>
    public void SaveToCamera();

    /// <summary>
    /// Apply gamma/color defaults to the camera.
    /// </summary>
    public void ApplyGammaDefaults();
}
