/*
 * Wraps a force-plate version for a debug selection list; its label is built once in the
 * constructor and is also returned by ToString.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public sealed class VirtualForcePlateVersionVM
{
    public VirtualForcePlateVersionVM(IForcePlateVersion version)
    {
        Version     = version;
        // Sizes print in centimetres with at most one decimal; a width of 60.0 and a length of
        // 40.26 give "60×40.3 cm" after the manufacturer.
        DisplayName = $"{version.ForcePlateManufacturer} {version.Width.Centimeters:0.#}×{version.Length.Centimeters:0.#} cm";
    }

    public IForcePlateVersion Version     { get; }
    public string             DisplayName { get; }
    public override string    ToString()  => DisplayName;
}
