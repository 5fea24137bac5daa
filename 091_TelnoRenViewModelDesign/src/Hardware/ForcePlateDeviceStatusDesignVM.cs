/*
 * Force plate status model made of plain settable properties, all left at their defaults: null
 * strings and HasError false.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Hardware;

namespace TelnoRen.ViewModel.Design.Hardware;

public sealed class ForcePlateDeviceStatusDesignVM : ReactiveObject, IForcePlateStatusVM
{
    public string ErrorMessage { get; set; }
    public bool HasError { get; set; }
    public string SamplesReceived { get; set; }
    public string SamplingRate { get; set; }
    public string State { get; set; }
}
