/*
 * Copies the legacy default video encoder profile index into VideoEncoderProfileId unchanged, so
 * an index of 2 becomes id 2, then saves the video settings. Failures are logged and rethrown.
 */
namespace MotionCatalyst.Settings.Migration.Steps;

using System;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Video;

public sealed class SettingsMigrationStepTo4 : SettingsMigrationStep
{
    protected override void Execute(ISettingsModel settingsModel)
    {
        try
        {
            var video = settingsModel.Video;
            
            int defaultVideoEncoderProfileIndex = video.DefaultVideoEncoderProfileIndex;
            video.VideoEncoderProfileId = defaultVideoEncoderProfileIndex;

            Log.Model.Info("Migrated DefaultVideoEncoderProfileIndex");

            video.Save();
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to migrate DefaultVideoEncoderProfileIndex");
            throw;
        }
    }
}
