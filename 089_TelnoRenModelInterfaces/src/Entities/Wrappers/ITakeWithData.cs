using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities.Wrappers
{
	/// <summary>
	/// Wrapper around entity objects
	/// </summary>
	public interface ITakeWithData
	{
		/// <summary>
		/// Lower-case name kept as declared; implementers and callers bind to it.
		/// </summary>
		int id { get; }

		/// <summary>
		/// Raw data loaded from storage.
		/// </summary>
		TakeData DataFromFiles { get; }

		Take Entity { get; }

		/// <summary>
		/// These let callers test for force or pressure data without loading or walking
		/// DataFromFiles.
		/// </summary>
		bool HasForceData();
		bool HasPressureData();
	}
}
