/*
 * Fills the debug pressure panel with fixed statistics and a centre-of-pressure point so it
 * renders in the designer, while its browse and save actions do nothing.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using UnitsNet;

namespace TelnoRen.ViewModel.Design.DebugViewer
{
	public class DebugPressureDataDesignVM : DebugPressureDataBaseVM
	{
		public DebugPressureDataDesignVM()
		{
			Max = 1190;
			Min = 190;
			Average = 790; 
			Median = 780;
			Percentile10 = 390;
			Percentile90 = 1000;
			Sum = 10000;
			LeftFootAverage = 50;
			LeftFootMax = 100;
			LeftFootSum = 1000;
			RightFootAverage = 51;
			RightFootMax = 101;
			RightFootSum = 1001;
			SetCop(Length2d.FromCentimeters(30.2, -10.9));
		}

		protected override void BrowseSaveDirectory()
		{
		}

		protected override void SaveFrameToFile()
		{
		}
	}
}
