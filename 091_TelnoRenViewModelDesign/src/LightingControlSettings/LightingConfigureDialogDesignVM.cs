/*
 * Builds the lighting configuration dialog for design time from four sample child view models.
 * They cover automation, dimming, the device connection and manual controls, and they are created
 * in the constructor. Each section of the dialog binds to its own child, so changes to a preview
 * belong in that child class.
 */
using System.Reactive.Disposables;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings
{
	public class LightingConfigureDialogDesignVM : ILightingConfigureDialogVM
	{
		public LightingConfigureDialogDesignVM()
		{
			// Each child is created once and held for the object's lifetime; no state is shared
			// between them.
			AutomationSettings = new LightingAutomationDesignVM();
			DimmingSettings = new LightingDimmingDesignVM();
			Device = new LightingControlDeviceDesignVM();
			ManualControls = new LightingManualControlsDesignVM();
		}

		public ILightingAutomationVM AutomationSettings { get; }
		public ILightingDimmingVM DimmingSettings { get; }
		public ILightingControlDeviceVM Device { get; }
		public ILightingManualControlsVM ManualControls { get; }

		public ICommand ResetConfigurationDialogToDefaultsCommand { get; private set; }
	}
}
