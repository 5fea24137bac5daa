/*
 * Adds live stance and force plate updates and live preparation to IDataBox.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
	public interface ILiveDataBox : IDataBox
	{
		void LiveTactilusDataUpdated(IStanceInfo stanceInfo);
		void LiveForcePlateDataUpdated();
		void PrepareLive();
	}
}
