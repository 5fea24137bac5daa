using MotionCatalyst.Logging;

using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

using System;

using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

///         UnitValue Factory for Angles (Setup-Angle, Back-swing Angle, Forward-swing Angle, Impact Angle, Head To Ball Height Angle )
public sealed class UnitValueAngleVMFactory
{
    private readonly FormatConfigAngle _formatConfigAngle;

    /// <summary>
    /// A null config fails at construction, so a missing registration shows up early rather than on
    /// the first angle.
    /// </summary>
    public UnitValueAngleVMFactory(FormatConfigAngle formatConfigAngle)
    {
        _formatConfigAngle = formatConfigAngle ?? throw new ArgumentNullException(nameof(formatConfigAngle));
    }

    ///         Retrieve a UnitValueVM for an angle, as defined by the UnitSystem
    public IUnitValueVM<Angle> GetAngleUnitValue(Angle? angle, string title, System.Globalization.CultureInfo culture = null)
    {
        // A missing angle becomes the dash item and is never formatted.
        if (!angle.HasValue)
        {
            return new UnitValueEmptyVM<Angle>(title);
        }

        // If no culture is passed, the shared default culture is used, so every angle is formatted
        // the same way.
        if (culture == null)
            culture = FormatConfigFactory.DefaultCulture;

        // Any failure while building the format is logged and shown as a dash instead of being
        // thrown into the UI.
        try
        {
            var formatConfig = _formatConfigAngle.GetAngleFormatConfig(culture);


            return new UnitValueUnitSystemVM<Angle, AngleUnit>(title,
                                             angle,
                                             formatConfig,
                                             true,
                                             isEditable: false);
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Exception.");

            return new UnitValueEmptyVM<Angle>(title);
        }
    }

    ///         Retrieve a UnitValueVM for an angle, as defined by the UnitSystem
    public IUnitValueVM<Angle> GetAngleUnitValue(double? degrees, string title, System.Globalization.CultureInfo culture = null)
    {
        // Treats the number as degrees, so 90 becomes a right angle. A null number gives the dash
        // item.
        var angle = degrees != null ? Angle.FromDegrees(degrees.Value) : default(Angle?);

        return GetAngleUnitValue(angle, title, culture);
    }
}
