/*
 * Builds the top-level view model by handing it the services and model parts held by one
 * TelnoRenSystem.
 */
using System;
using TelnoRen.Backend;



namespace TelnoRen.ViewModel
{
    public class ViewModelFactory
    {
        readonly TelnoRenSystem _telnoRenSystem;

        public ViewModelFactory(TelnoRenSystem telnoRenSystem)
        {
            // Rejects a null system at construction, so CreateTelnoRenVM can read from it without
            // checks.
            if (telnoRenSystem == null)
            {
                throw new ArgumentNullException("telnoRenSystem");
            }

            _telnoRenSystem = telnoRenSystem;
        }

        /// <summary>
        /// Each call creates a new TelnoRenVM, with its arguments read from the system at the time
        /// of the call.
        /// </summary>
        public TelnoRenVM CreateTelnoRenVM()
        {
            return new TelnoRenVM(
                _telnoRenSystem.Model.AutoSwingCapture,
                _telnoRenSystem.Model.Data,
                _telnoRenSystem.Model.Persistence,
                _telnoRenSystem.Model.Settings,
                _telnoRenSystem.Model.State,
                _telnoRenSystem.Model.Analysis,
                _telnoRenSystem.LicenseService,
                _telnoRenSystem.Model.MailService,
                _telnoRenSystem.Model.VideoSourceManagement,
                _telnoRenSystem.Model.WindowsDeviceModel,
                _telnoRenSystem.Model.HardwareDeviceModel,
                _telnoRenSystem.VideoPlaybackService,
                _telnoRenSystem.Model.Persistence.Database,
                _telnoRenSystem.Model.LightingControl,
                _telnoRenSystem.Model.Application);
        }
    }
}
