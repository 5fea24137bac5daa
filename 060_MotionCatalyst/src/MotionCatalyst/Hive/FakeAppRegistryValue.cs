/*
 * Holds one registry string in memory and runs a callback supplied by its owner after each change,
 * so the owner can persist it.
 */
namespace MotionCatalyst.Hive
{
	using System;
	using TelnoRen.Installation.Info;

	/// <summary>
	///   In-memory registry value that reports each change to its owner.
	/// </summary>
	internal sealed class FakeAppRegistryValue : IAppRegistryValue, IReadOnlyAppRegistryValue
	{
		/// <summary>
		/// Runs after every store, including deletes, because DeleteValue and TryDeleteValue go
		/// through SetValue with null.
		/// </summary>
		private readonly Action _afterSetValueHandler;
		private string? _value;

		public FakeAppRegistryValue(string? value, Action onValueChanged)
		{
			this._value = value;
			this._afterSetValueHandler = onValueChanged ?? throw new ArgumentNullException(nameof(onValueChanged));
		}

		/// <inheritdoc />
		public void DeleteValue() => this.SetValue(null);

		/// <inheritdoc />
		public string? GetValue() => this._value;

		/// <inheritdoc />
		public void SetValue(string value, bool useRegFileToElevatePermissions = false)
		{
			// The value is stored before the callback runs, so the callback reads the new value;
			// the elevation flag is ignored.
			this._value = value;
			this._afterSetValueHandler();
		}

		/// <inheritdoc />
		public bool TryDeleteValue() => this.TrySetValue(null);

		/// <inheritdoc />
		public string? TryGetValue() => this._value;

		/// <inheritdoc />
		public bool TrySetValue(string value, bool useRegFileToElevatePermissions = false)
		{
			// Returns true whenever SetValue returns; an exception from the callback propagates
			// rather than producing false.
			this.SetValue(value, useRegFileToElevatePermissions);
			return true;
		}
	}
}
