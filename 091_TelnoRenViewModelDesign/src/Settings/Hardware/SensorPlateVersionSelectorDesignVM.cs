/*
 * Wraps one sensor plate version for selection lists. It builds a display name from the version's
 * dimensions, pressure pad cell count and release year. Equality and hashing go through the
 * wrapped version, so two selectors for equal versions compare equal and hash alike.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateVersionSelectorDesignVM(ISensorPlateVersion sensorPlateVersion) : ReactiveObject, ISensorPlateVersionSelectorVM, IEquatable<ISensorPlateVersionSelectorVM>,
    IEquatable<ISensorPlateVersion>
{
    /// <summary>
    /// A null version fails at construction with ArgumentNullException, so every member can
    /// dereference the field.
    /// </summary>
    private readonly ISensorPlateVersion _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
    public string FriendlyName => ToString();
    public ISensorPlateVersion Version => _sensorPlateVersion;
	public bool IsTestVersion { get; } = false;

	/// <summary>
	/// The cell count is rows times columns of the layout the factory creates for the pressure pad;
	/// it is left out when there is no pad. Convert.ToInt32 rounds halves to even. Example: 100 x
	/// 60 cm virtual dimensions with a 32 x 16 pad give "&lt;Name&gt; - 100x60 cm, 512 cells
	/// (&lt;release year&gt;)", and a 44.5 cm side would show as 44.
	/// </summary>
	public override string ToString()
	{
		var d = _sensorPlateVersion.VirtualDimensions;
		string cellStr = "";

		IPressurePadLayout? layout = _sensorPlateVersion.PressurePad != null
			? PressurePadLayoutFactory.Create(_sensorPlateVersion.PressurePad)
			: null;

		if (layout != null)
		{
			var cells = layout.Rows * layout.Columns;
			cellStr = $", {cells} cells";
		}

		var releaseYear = _sensorPlateVersion.ReleaseDate.Year;
		int width = Convert.ToInt32(d.X.Centimeters);
		int depth = Convert.ToInt32(d.Y.Centimeters);
		return $"{_sensorPlateVersion.Name} - {width}x{depth} cm{cellStr} ({releaseYear})";
	}

	public PressurePadVersion? PressurePadVersion => _sensorPlateVersion.PressurePad;
    public IForcePlateVersion ForcePlateVersion => _sensorPlateVersion.ForcePlate;

    public bool Equals(ISensorPlateVersionSelectorVM? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return _sensorPlateVersion.Equals(other.Version);
    }

    public bool Equals(ISensorPlateVersion? other)
    {
        if (other is null)
            return false;

        // The comparison runs from the other version's side, so that object's Equals decides the
        // result.
        return other.Equals(_sensorPlateVersion);
    }

    public override bool Equals(object? obj)
    {
        // Only another selector can be equal here. A bare version object returns false even when
        // it matches the wrapped one.
        return ReferenceEquals(this, obj) ||
               obj is ISensorPlateVersionSelectorVM other && Equals(other);
    }

    public override int GetHashCode()
    {
        return _sensorPlateVersion.GetHashCode();
    }
}
