/*
 * Parses a Torbetro force plate identifier into serial, model and nameplate text for display.
 */
using System;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// View model describing a simulated Torbetro force plate amplifier from its identifier; all values
/// are fixed at construction.
/// </summary>
public sealed class VirtualTorbetroAmpVM : ReactiveObject
{
    public VirtualTorbetroAmpVM(ForcePlateIdentifier identifier)
    {
        // The type is checked first, so only Torbetro identifiers reach the parser. A parse
        // failure is reported as a separate ArgumentException.
        if (identifier.Type != ForcePlateDeviceType.Torbetro)
            throw new ArgumentException("Identifier must be of type Torbetro.", nameof(identifier));

        if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(identifier, out var serial, out var model, out var nameplate))
            throw new ArgumentException("Failed to parse Torbetro identifier.", nameof(identifier));

        Identifier = identifier;
        Serial = serial;
        Model = model;
        // A zero nameplate shows as Empty. Otherwise both sides are truncated to whole
        // millimetres, so 600.7 by 400 mm becomes 600×400.
        NameplateLabel = nameplate != Length2d.Zero
            ? $"{(int)nameplate.X.Millimeters}×{(int)nameplate.Y.Millimeters}"
            : "Empty";
    }

    public ForcePlateIdentifier Identifier { get; }
    public string Serial { get; }
    public string Model { get; }
    public string NameplateLabel { get; }
}
