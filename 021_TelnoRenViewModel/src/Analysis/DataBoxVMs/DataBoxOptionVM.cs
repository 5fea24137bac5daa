/*
 * A named option with a check state and an enabled state that raises property change notifications
 * and passes every IsChecked assignment to a callback supplied by its creator. Both flags start as
 * true, so that callback already runs once, with true, during construction.
 */
using ReactiveUI;
using System;
using MelraLin.Utils.Extensions;
using System.Reactive.Linq;
using System.Windows;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using static MotionCatalyst.Logging.Log;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Implementation for a data box option
	/// </summary>
	internal sealed class DataBoxOptionVM
		: ReactiveObject,
			IDataBoxOptionVM
	{
		#region Private Data

		private readonly Action<bool> _isCheckChanged;
		private bool _isChecked;
		private bool _isEnabled;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the DataBoxOptionVM
		/// </summary>
		public DataBoxOptionVM( Action<bool> isCheckChanged, string name )
		{
			// Stored before IsChecked is set below, because the IsChecked setter invokes this
			// callback.
			_isCheckChanged = isCheckChanged;
			Name = name;

			IsChecked = true;
			IsEnabled = true;
		}

		#endregion

		#region Public Properties

		/// <inheritdoc />
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				_ = this.RaiseAndSetIfChanged( ref _isChecked, value );
				// Runs on every assignment, even when the value is unchanged and no notification
				// was raised.
				_isCheckChanged( value );
			}
		}

		/// <inheritdoc />
		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				_ = this.RaiseAndSetIfChanged( ref _isEnabled, value );
			}
		}

		/// <inheritdoc />
		public string Name { get; }

		/// <inheritdoc />
		public bool HasSeparatorAbove { get; init; }

		#endregion
	}
}
