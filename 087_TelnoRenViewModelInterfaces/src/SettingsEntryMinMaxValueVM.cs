/*
 * Wraps a numeric setting with optional bounds, a step increment, a format string and a spinner
 * flag, all as ReactiveUI properties. Assigning Value first clamps it to Min..Max when both are
 * set, then passes it through NewValueValidator. Only a real change updates the field and raises
 * ValueChanged, and the event is held back while SuppressValueUpdateCounter is above zero. The
 * two-parameter subclass forwards each change to a handler along with its setting object.
 */
using System;
using TelnoRen.Utilities;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using MelraLin.Utils;

namespace TelnoRen.ViewModel.Interfaces
{
	public class SettingsEntryMinMaxValueVM<T, S> : SettingsEntryMinMaxValueVM<T> where T : struct, IComparable<T>
	{
		public SettingsEntryMinMaxValueVM(IHandleValueChangedHandler<T, S> settingChangedHandler, S setting)
		{
			Setting = setting;

			ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
		}

		public S Setting { get; }
	}

	public class SettingsEntryMinMaxValueVM<T> : ReactiveObject, ISettingsEntryMinMaxValueVM<T> where T : struct, IComparable<T>
	{
		public SettingsEntryMinMaxValueVM()
		{
			IsAvailable = true;
			Enabled = true;
		}

		public bool Updating;

		public event Action<T, bool> ValueChanged;
		public virtual string DisplayName { get; } = string.Empty;
		public virtual string Description { get; } = string.Empty;
		private bool _showButtonSpinner;
		public bool ShowButtonSpinner
		{
			get => _showButtonSpinner;
			set => this.RaiseAndSetIfChanged(ref _showButtonSpinner, value);
		}

		private string _formatString = "G";
		public string FormatString
		{
			get => _formatString;
			set => this.RaiseAndSetIfChanged(ref _formatString, value);
		}
		private bool _enabled = true;
		public bool Enabled
		{
			get => _enabled;
			set => this.RaiseAndSetIfChanged(ref _enabled, value);
		}
		private T? _increment = default(T);
		public T? Increment
		{
			get => _increment;
			set => this.RaiseAndSetIfChanged(ref _increment, value);
		}
		private bool _isAvailable;

		public bool IsAvailable
		{
			get => _isAvailable;
			set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
		}
		/// <summary>
		/// Min and Max start as default(T), which is zero for numeric types, not null. A fresh
		/// instance therefore clamps every assignment to 0 until the bounds are changed or cleared.
		/// </summary>
		private T? _max = default(T);
		public T? Max
		{
			get => _max; 
			set => this.RaiseAndSetIfChanged(ref _max, value);
		}
		private T? _min = default(T);
		public T? Min
		{
			get => _min;
			set => this.RaiseAndSetIfChanged(ref _min, value);
		}
		private T _value;

		public Func<T, T> NewValueValidator { get; set; }

		protected long SuppressValueUpdateCounter;
		public virtual T Value
		{
			get => _value;

			set
			{
				// Clamping runs before validation, so the validator sees the clamped value and its
				// result is stored unchecked. For example, with Min 0 and Max 10, an input of 15
				// becomes 10 before the validator runs.
				if (Max.HasValue && Min.HasValue)
					value = value.Clamp(Min.Value, Max.Value);

				if (NewValueValidator != null)
					value = NewValueValidator(value);

				// The check uses the final clamped and validated value. Writing 15 when Value is
				// already 10 and Max is 10 changes nothing and raises nothing.
				if (!_value.Equals(value))
				{
					this.RaiseAndSetIfChanged(ref _value, value);
					// Interlocked.Read gives an atomic 64-bit read. While the counter is positive,
					// the property still changes and notifies bindings, but ValueChanged stays
					// silent.
					if (System.Threading.Interlocked.Read(ref this.SuppressValueUpdateCounter) <= 0)
						ValueChanged?.Invoke(value, Updating);
				}
			}
		}
	}
}
