/*
 * Wraps one sensor plate version for display in a selection list. It builds a friendly name from
 * the plate name, its size in centimetres, an optional pressure-pad cell count and the release
 * year. The name is computed once at construction. Equality and hash code depend only on the
 * wrapped version, so two wrappers of equal versions count as the same entry.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    internal class SensorPlateVersionSelectorVM : ViewModelBase, ISensorPlateVersionSelectorVM, IEquatable<ISensorPlateVersionSelectorVM>
    {
        private readonly ISensorPlateVersion _sensorPlateVersion;

        public SensorPlateVersionSelectorVM(ISensorPlateVersion sensorPlateVersion, bool isTestVersion = false)
        {
            IsTestVersion = isTestVersion;
            _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
            Version = sensorPlateVersion;
            // The name is built once here; ToString is sealed, so this constructor call cannot
            // reach an override in a derived type.
            FriendlyName = ToString();
        }
        
        public IForcePlateVersion ForcePlateVersion => _sensorPlateVersion.ForcePlate;

        public string FriendlyName
        {
            get;
        }

        public bool IsTestVersion { get; }
        public PressurePadVersion PressurePadVersion => _sensorPlateVersion.PressurePad;
        public ISensorPlateVersion Version { get; }

        public sealed override string ToString()
        {
            var     dim2d   = _sensorPlateVersion.VirtualDimensions;
            var     year    = _sensorPlateVersion.ReleaseDate.Year;
            string  strCells = "";

            // The cell count is added only when a pressure pad exists; for example, 48 rows by 64
            // columns gives ", 3072 cells".
            if(_sensorPlateVersion.PressurePad is {} pressurePad)
            {
                var numCells = pressurePad.Rows * pressurePad.Columns;
                strCells     = $", {numCells} cells";
            }

            // With a force plate and more than one plate, the size shown is the force plate's own
            // dimensions to one decimal place, for example 60x40 shows as "60.0x40.0 cm", instead
            // of the virtual dimensions.
            if(_sensorPlateVersion.ForcePlate is {} forcePlate && _sensorPlateVersion.NumForcePlates > 1)
            {
                dim2d = _sensorPlateVersion.ForcePlate.Dimensions;
                var xCm  = dim2d.Centimeters.X;
                var yCm  = dim2d.Centimeters.Y;
                return $"{_sensorPlateVersion.Name} - {xCm:N1}x{yCm:N1} cm{strCells} ({year})";
            }
            else
            {
                // Convert.ToInt32 rounds half to even, so virtual dimensions 60.4 by 40.5 appear
                // as "60x40 cm".
                var xCm  = Convert.ToInt32(dim2d.Centimeters.X);
                var yCm  = Convert.ToInt32(dim2d.Centimeters.Y);
                return $"{_sensorPlateVersion.Name} - {xCm}x{yCm} cm{strCells} ({year})";
            }
        }

        /// <summary>
        /// Equality depends only on Version, matching GetHashCode, so wrappers of equal versions
        /// can be found in hashed collections and list lookups.
        /// </summary>
        public bool  Equals(ISensorPlateVersionSelectorVM other) => Version.Equals(other?.Version);
        public override bool  Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is ISensorPlateVersionSelectorVM vm && Equals(vm);
        }

        public override int GetHashCode() => Version.GetHashCode();
    }
}
