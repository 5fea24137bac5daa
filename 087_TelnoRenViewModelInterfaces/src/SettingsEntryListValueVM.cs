/*
 * Wraps a reference-type value chosen from a list of available values. The value, the list, and
 * the enabled and availability flags all raise ReactiveUI notifications. A real change of Value
 * also raises ValueChanged with the new value and the Updating flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
	public class SettingsEntryListValueVM<T> : ReactiveObject, ISettingsEntryListValueVM<T> where T : class
	{
		public SettingsEntryListValueVM()
		{
			IsAvailable = true;
			Enabled = true;
		}

		public bool Updating;

		public event Action<T, bool> ValueChanged;
		public virtual string DisplayName { get; } = string.Empty;
		public virtual string Description { get; } = string.Empty;
		private ReadOnlyCollection<T> _availableValues;
		private bool _enabled = true;

		public ReadOnlyCollection<T> AvailableValues
		{
			get => _availableValues;
			set => this.RaiseAndSetIfChanged(ref _availableValues, value);
		}
		public bool Enabled
		{
			get => _enabled;
			set => this.RaiseAndSetIfChanged(ref _enabled, value);
		}
		private bool _isAvailable;

		public bool IsAvailable
		{
			get => _isAvailable;
			set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
		}
		private T _value;

		public T Value
		{
			get => _value;

			set
			{
				// The default comparer handles null on either side. Going from a value to null
				// counts as a change and fires the event, while assigning an equal value fires
				// nothing. The setter does not check the value against AvailableValues.
				var valueChanged = !EqualityComparer<T>.Default.Equals(_value, value);

				this.RaiseAndSetIfChanged(ref _value, value);

				if (valueChanged)
					ValueChanged?.Invoke(value, Updating);
			}
		}
	}
}
