using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Utils.Extensions;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Describes a type of key metric, it's value and if there is a problem with the data
	/// </summary>
	public sealed class KeyMetricItemVM
		: ReactiveObject, // Base class for all view models, provides property changed events
			IKeyMetricItemVM // an item which contains the key metric data
	{
		#region Public Constructors

		/// <summary>
		/// Creates a new instance of the KeyMetricItemVM
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value">the value of the key metric, if null, the value is determined
		/// to be an error</param>
		public KeyMetricItemVM( AnalysisResultTypeEnum type, string? value )
		{
			Type = type;
			Description = type.GetDescription();
			Value = value;

			// A null value is the only sign of a missing metric; an empty string counts as a
			// value.
			HasError = value == null;

			if (HasError)
			{
				// ErrorDescription is set only when HasError is true and stays null otherwise.
				ErrorDescription = GetErrorDescription( type );
			}
		}

		#endregion

		#region Public Properties

		/// <inheritdoc />
		public AnalysisResultTypeEnum Type { get; }

		/// <inheritdoc />
		public string Description { get; }

		/// <inheritdoc />
		public string? ErrorDescription { get; }

		/// <inheritdoc />
		public bool HasError { get; }

		/// <inheritdoc />
		public string? Value { get; }

		#endregion

		#region Private Methods

		private static string GetErrorDescription( AnalysisResultTypeEnum type )
		{
			// Dual-plate metrics get their own message so the user knows they need a second force
			// plate.
			if (type.IsDualPlateResult())
			{
				return "This key metric is not available because it requires dual force plate data";
			}

			return "This key metric is not available";
		} // end of GetErrorDescription
		#endregion
	} // end of KeyMetricItemVM
}
