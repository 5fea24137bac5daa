/*
 * Supplies the labels and tooltips for an auto-capture control and the logic that moves the shared
 * workspace into armed mode. The constructor fills every text property once, and each setter
 * raises PropertyChanged with its own name so bindings refresh. CanArm allows arming only from the
 * PreCapture or PostCapture workspace states. Arm then sets ArmedMode. If anything in that step
 * throws, it logs the error, shows a dialog and clears ArmChecked so the bound toggle does not
 * stay checked.
 */
using System;
using MelraLin.WpfFramework.Dialogs;
using TelnoRen.Common;
using TelnoRen.Common.Commands;
using TelnoRen.Common.Logging;
using TelnoRen.Licensing;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;

namespace TelnoRen.ViewModel.Analysis
{
	public class ArmControlViewModel : ViewModelBase
	{

		#region Private Instance Variables
		private readonly StateModel _stateModel;

		private DelegateCommand _armCommand;
		private string _armToggleButtonContent;
		private string _armToggleButtonTooltip;

		private string _hitSensitivityLabelContent;

		private string _manualTriggerButtonContent;
		private string _manualTriggerButtonTooltip;
		private DelegateCommand _manualTriggerCommand;
		private string _recordLabelContent;

		private bool _armChecked;
		#endregion

		#region Constructors

		/// <summary>
		/// The state model is kept for CanArm and Arm, which read and write its
		/// Workspace.SystemState; the license service is exposed through the settable
		/// LicensingService property.
		/// </summary>
		public ArmControlViewModel(StateModel stateModel, LicenseService licenseService)
		{
			_stateModel = stateModel;

			LicensingService = licenseService;
			RecordLabelContent = "Record";
			ArmToggleButtonContent = "Auto Capture";
			HitSensitivityLabelContent = "Hit Sensitivity";
			ManualTriggerButtonContent = "Manual Trigger";
			ManualTriggerButtonTooltip = "Click this button approximately at the moment of impact to record manually";
			ArmToggleButtonTooltip = "Activate Capture Mode";
		}

		#endregion

		#region Public Instance Properties
		public LicenseService LicensingService { get; set; }

		/// <summary>
		/// Bound state of the auto-capture toggle; Arm sets it back to false when arming fails.
		/// </summary>
		public bool ArmChecked
		{
			get { return _armChecked; }
			set
			{
				_armChecked = value;
				OnPropertyChanged("ArmChecked");
			}
		}

		public string ArmToggleButtonTooltip
		{
			get { return _armToggleButtonTooltip; }
			set
			{
				_armToggleButtonTooltip = value;
				OnPropertyChanged("ArmToggleButtonTooltip");
			}
		}

		public string RecordLabelContent
		{
			get { return _recordLabelContent; }
			set
			{
				_recordLabelContent = value;
				OnPropertyChanged("RecordLabelContent");
			}
		}

		public string ArmToggleButtonContent
		{
			get { return _armToggleButtonContent; }
			set
			{
				_armToggleButtonContent = value;
				OnPropertyChanged("ArmToggleButtonContent");
			}
		}

		public string HitSensitivityLabelContent
		{
			get { return _hitSensitivityLabelContent; }
			set
			{
				_hitSensitivityLabelContent = value;
				OnPropertyChanged("HitSensitivityLabelContent");
			}
		}

		public string ManualTriggerButtonContent
		{
			get { return _manualTriggerButtonContent; }
			set
			{
				_manualTriggerButtonContent = value;
				OnPropertyChanged("ManualTriggerButtonContent");
			}
		}

		public string ManualTriggerButtonTooltip
		{
			get { return _manualTriggerButtonTooltip; }
			set
			{
				_manualTriggerButtonTooltip = value;
				OnPropertyChanged("ManualTriggerButtonTooltip");
			}
		}

		#endregion

		#region Private Instance Methods
		private bool CanManualTrigger()
		{
			return false;
		}

		private void ManualTrigger()
		{ }

		/// <summary>
		/// For example, a workspace already in ArmedMode yields false, as does any state other than
		/// PreCapture or PostCapture.
		/// </summary>
		private bool CanArm()
		{
			if(_stateModel.Workspace.SystemState == SystemStateEnum.PreCapture ||
				_stateModel.Workspace.SystemState == SystemStateEnum.PostCapture)
			{
				return true;
			}
			return false;
		}
		private void Arm()
		{
			try
			{
				var workspace = _stateModel.Workspace;
				// This read runs before the state change, so if it throws, SystemState is left as
				// it was and control goes straight to the catch block.
				var count = SettingsModel.Instance.Hardware.EnabledVideoSources.Count;
				workspace.SystemState = SystemStateEnum.ArmedMode;
			}
			catch(Exception)
			{
				// The user is shown the message and the toggle is reset, as the system stays unarmed.
				const string mssg = "Error enabling auto capture mode." + 
									"\nVideo cameras connected to the system can not have the same name. " +
									"Please go 'Main Menu' > 'Settings' > 'Cameras' and make sure that all cameras have different names.";
				// The same text is written to the debug log before the dialog is shown.
				Log.Debug(mssg);
				MessageDialog.Current.ShowErrorDialog("Auto capture failed", mssg);
				ArmChecked = false;
			}
		}

		#endregion
	}
}
