/*
 * Wraps one non-null sensor plate version for the selector list and builds its display name once,
 * at construction, from the version's name, size, pressure cell count and release year. Equality
 * and hashing go through the wrapped version, so two selectors for the same version match each
 * other, and a selector also matches the raw version.
 */
using System;
using ReactiveUI;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class SensorPlateVersionSelectorVM : ReactiveObject, ISensorPlateVersionSelectorVM
{
    private readonly ISensorPlateVersion _sensorPlateVersion;

    public SensorPlateVersionSelectorVM(ISensorPlateVersion sensorPlateVersion, bool isTestVersion = false)
    {
        IsTestVersion = isTestVersion;
        _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
        // Must follow the assignment above, because ToString reads the wrapped version.
        FriendlyName = ToString();
    }

    public string FriendlyName { get; }
    public bool IsTestVersion { get; }
    public ISensorPlateVersion Version => _sensorPlateVersion;

    public override string ToString()
    {
        var length2d = _sensorPlateVersion.VirtualDimensions;
        int year = _sensorPlateVersion.ReleaseDate.Year;

        string versionType = "";
        // The layout exists only when the version has a pressure pad; a 32-row by 16-column layout
        // adds ", 512 pressure cells" to the name.
        var pressureLayout = _sensorPlateVersion.PressurePad != null
            ? TelnoRen.Model.Hardware.PressurePadLayoutFactory.Create(_sensorPlateVersion.PressurePad)
            : null;
        if (pressureLayout is not null)
        {
            int pressureCellCount = pressureLayout.Rows * pressureLayout.Columns;

            versionType = $", {pressureCellCount} pressure cells";
        }

        // Versions with more than one force plate show the force plate's total area to one decimal
        // place instead of the virtual dimensions.
        if (_sensorPlateVersion.ForcePlate is not null && _sensorPlateVersion.NumForcePlates > 1)
        {
            length2d = _sensorPlateVersion.ForcePlate.TotalArea;
            double xCm = length2d.X.Centimeters;
            double yCm = length2d.Y.Centimeters;
            return $"{_sensorPlateVersion.Name} - {xCm:N1}x{yCm:N1} cm{versionType} ({year})";
        }

        // Dual pressure pad layouts show only the left sensor's area.
        if (pressureLayout is MelraLin.Collect.Core.PressurePad.IDualPressurePadLayout)
        {
            length2d = ((MelraLin.Collect.Core.SensorPlate.IDualSensorPlateLayout)pressureLayout).LeftSensorTotalAreaRect.Dimensions;
            double xCm = length2d.X.Centimeters;
            double yCm = length2d.Y.Centimeters;
            return $"{_sensorPlateVersion.Name} - {xCm:N1}x{yCm:N1} cm{versionType} ({year})";
        }

        else
        {
            // Convert.ToInt32 rounds halves to even, so 42.5 cm shows as 42 and 43.5 cm as 44.
            int xCm= Convert.ToInt32(length2d.X.Centimeters);
            int yCm = Convert.ToInt32(length2d.Y.Centimeters);
            return $"{_sensorPlateVersion.Name} - {xCm}x{yCm} cm{versionType} ({year})";
        }
    }

    /// <summary>
    /// A null selector passes null to the wrapped version's Equals.
    /// </summary>
    public bool Equals(ISensorPlateVersionSelectorVM other) => _sensorPlateVersion.Equals(other?.Version);

    public bool Equals(ISensorPlateVersion other) => _sensorPlateVersion.Equals(other);

    public override bool Equals(object obj) => ReferenceEquals(this, obj) 
        || (obj is ISensorPlateVersionSelectorVM vm && Equals(vm));

    /// <summary>
    /// Uses the same version as Equals, so equal selectors hash alike.
    /// </summary>
    public override int GetHashCode() => _sensorPlateVersion.GetHashCode();
}
