/*
 * Wraps one sensor plate version for a selector list. It shows a label built from the version's
 * name, size, pad cell count and release year. Equality and hashing go through the wrapped version
 * only, so two wrappers of equal versions count as the same item.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class SensorPlateVersionSelectorDesignVM : ViewModelBase, ISensorPlateVersionSelectorVM
	{
		private readonly ISensorPlateVersion _sensorPlateVersion;

		public SensorPlateVersionSelectorDesignVM(ISensorPlateVersion sensorPlateVersion)
		{
			// A null version is rejected here, so the later reads of Version and ToString can rely
			// on it.
			_sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
			IsTestVersion = false;
		}

		public string FriendlyName => ToString();

		public ISensorPlateVersion Version => _sensorPlateVersion;

		public bool IsTestVersion { get; }

		public override string ToString()
		{
			// Uses force plate dimensions first, then pressure pad size, then zero when neither
			// part exists.
			var dimensions = _sensorPlateVersion.ForcePlate?.Dimensions ?? _sensorPlateVersion.PressurePad?.Size ?? MelraLin.MotionCatalyst.DomainModel.Types.Length2d.Zero;

			var padCellInfo = string.Empty;
			if (_sensorPlateVersion.PressurePad != null)
			{
				// Example: a 16-row by 16-column pad gives ", 256 cells". With no pad, the text
				// stays empty.
				var cellCount = _sensorPlateVersion.PressurePad.Rows * _sensorPlateVersion.PressurePad.Columns;
				padCellInfo = $", {cellCount} cells";
			}

			var year = _sensorPlateVersion.ReleaseDate.Year;
			// Convert.ToInt32 rounds to the nearest integer, with halves going to even. So 50.5
			// becomes 50 and 51.5 becomes 52.
			var w = System.Convert.ToInt32(dimensions.Centimeters.X);
			var h = System.Convert.ToInt32(dimensions.Centimeters.Y);
			// Example: a 100 by 50 cm plate with a 256-cell pad gives "Name - 100x50 cm, 256 cells
			// (year)".
			return $"{_sensorPlateVersion.Name} - {w}x{h} cm{padCellInfo} ({year})";
		}

		public PressurePadVersion PressurePadVersion => _sensorPlateVersion.PressurePad;

		public IForcePlateVersion ForcePlateVersion => _sensorPlateVersion.ForcePlate;

		public bool Equals(ISensorPlateVersionSelectorVM other)
		{
			if (other == null)
			{
				return false;
			}
			// The == check returns true at once for the same instance before comparing versions.
			if (this == other)
			{
				return true;
			}

			return Version.Equals(other.Version);
		}

		public override bool Equals(object obj)
		{
			// A different reference must be a selector view model whose version is equal. The same
			// reference is equal at once.
			if (this != obj)
			{
				return obj is ISensorPlateVersionSelectorVM vm && Equals(vm);
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Hashes the version, which matches Equals comparing only versions.
			return Version.GetHashCode();
		}
	}
}
