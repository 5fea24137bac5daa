/*
 * Wraps a boolean setting as a ReactiveUI property. A change raises property notifications and a
 * ValueChanged event with the new value and the current Updating flag. The generic subclass
 * attaches a setting object and, when given a handler, forwards every change to that handler
 * together with the setting.
 */
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
	public class SettingsEntryBoolValueVM<S> : SettingsEntryBoolValueVM
	{
		public SettingsEntryBoolValueVM(S setting)
		{
			Setting = setting;
		}

		public SettingsEntryBoolValueVM(IHandleValueChangedHandler<bool, S> settingChangedHandler, S setting)
			: this(setting)
		{
			// The handler gets the value, this entry's Setting and the Updating flag that was
			// current when the value changed.
			ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
		}

		public S Setting { get; }
	}

	public class SettingsEntryBoolValueVM : ReactiveObject, ISettingsEntryBoolVM
	{
		public bool Updating;

		protected long SuppressValueUpdateCounter;

		public SettingsEntryBoolValueVM()
		{
			IsAvailable = true;
			Enabled = true;
		}

		public event Action<bool, bool> ValueChanged;
		public virtual string DisplayName { get; } = string.Empty;
		public virtual string Description { get; } = string.Empty;
		private bool _enabled;
		public bool Enabled
		{
			get => _enabled;
			set => this.RaiseAndSetIfChanged(ref _enabled, value);
		}
		private bool _value;
		private bool _isAvailable;

		public bool IsAvailable
		{
			get => _isAvailable;
			set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
		}

		public bool Value
		{
			get => _value;
			set
			{
				// The comparison must happen before the assignment, because afterwards _value
				// already equals value. Because of this, setting true twice in a row raises the
				// event only once.
				var valueChanged = !_value.Equals(value);

				this.RaiseAndSetIfChanged(ref _value, value);

				if (valueChanged)
					ValueChanged?.Invoke(value, Updating);
			}
		}
	}
}
