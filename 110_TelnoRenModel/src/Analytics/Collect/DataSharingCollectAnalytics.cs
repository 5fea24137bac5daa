/*
 * Sends the user's data-sharing consent to Firebase as a user property each time the privacy
 * settings are saved. The constructor subscribes to the save notifications and keeps the
 * subscription in a disposable group, so reports continue until Dispose ends them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analytics.Collect
{
    public sealed class DataSharingCollectAnalytics : IDataSharingCollectAnalytics, IDisposable
    {
        private readonly IFirebaseAnalytics _firebaseAnalytics;
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly UserInfoHelper _userInfoHelper;
        private readonly SettingsModel _settingsModel;

        public DataSharingCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics, [NotNull] SettingsModel settingsModel, [NotNull] UserInfoHelper userInfoHelper)
        {
            _firebaseAnalytics = firebaseAnalytics;
            _userInfoHelper = userInfoHelper;
            _settingsModel = settingsModel;

            settingsModel.Privacy.GetSavedObservable()
                .SubscribeAsync(AutoCollectAsync)
                .AddTo(_cds);
        }

        private System.Threading.Tasks.Task AutoCollectAsync()
        {
            return _firebaseAnalytics.CollectSafeAsync("data sharing", analytics =>
            {
                // Settings are read when the save fires, so the report carries the value just
                // saved. It is keyed by the user id derived from the stored ObvaNex username.
                return analytics
                    .AddUserProperties(_userInfoHelper.GetCurrentUserId(_settingsModel.General.ObvaNexUsername), details =>
                    {
                        details.With("data_sharing_consent", _settingsModel.Privacy.DataSharing.Consented.ToString());
                    })
                    .CollectAsync();
            });
        }

        public void Dispose()
        {
            // Disposing the group ends the subscription and stops further automatic reports.
            _cds.Dispose();
        }
    }
}
