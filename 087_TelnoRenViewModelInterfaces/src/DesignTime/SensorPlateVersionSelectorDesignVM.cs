/*
 * Wraps a MotionPlateVersion for a version picker. The constructor copies the version number and
 * builds FriendlyName from ToString, setting both through SetValue from ViewModelBase. ToString
 * takes the plate size from the force plate when one exists and from the pressure pad otherwise.
 * It then formats the name, size in whole centimetres, cell count and release year.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common.Units;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class SensorPlateVersionSelectorDesignVM : ViewModelBase, ISensorPlateVersionSelectorVM
	{
		private readonly MotionPlateVersion _mpVersion;
		private string _friendlyName;
		private int _version;

		public SensorPlateVersionSelectorDesignVM(MotionPlateVersion mpVersion)
		{
			_mpVersion = mpVersion;
			Version = mpVersion.Version;
			FriendlyName = ToString();
		}

		public string FriendlyName
		{
			get { return _friendlyName; }
			set { SetValue(ref _friendlyName, value); }
		}

		public int Version
		{
			get { return _version; }
			set { SetValue(ref _version, value); }
		}

		public bool IsTestVersion { get; private set; }

		public override string ToString()
		{
			SIDistance2D plateSize = _mpVersion.ForcePlate == null
										 ? new SIDistance2D(_mpVersion.PressurePad.Size.X, _mpVersion.PressurePad.Size.Y)
										 : _mpVersion.ForcePlate.Dimensions;

			SIDistance2D size = plateSize;
			// PressurePad is read here in both branches, so it must be set even when a force plate
			// supplies the size; for example, 32 rows by 64 columns gives "2048 cells".
			var cellCount = _mpVersion.PressurePad.Rows * _mpVersion.PressurePad.Columns;
			var releaseYear = _mpVersion.ReleaseDate.Year;
			return string.Format("{0} - {1}x{2} cm, {3} cells ({4})", _mpVersion.Name, Convert.ToInt16(size.Centimeters.X), 
				Convert.ToInt16(size.Centimeters.Y), cellCount, releaseYear);
		}
	}

}
