using System;
using MelraLin.DomainModel.Core;


namespace  TelnoRen.Model.Interfaces.Analysis.Data
{
	/// <summary>
	/// Represents parameters that guide the analysis process.
	/// </summary>
	public interface IAnalysisParameters
	{
		/// <summary>
		/// The activity that the analysis is being performed for.
		/// </summary>
		ActivityEnum Activity { get; }
		/// <summary>
		/// A boolean indicating if the analysis is being performed on a dual plate setup.
		/// </summary>
		bool DualPlateSetup { get; }
		/// <summary>
		/// The weight of the user.
		/// </summary>
		System.Nullable<UnitsNet.Mass> UserWeight { get; }
	}
}
