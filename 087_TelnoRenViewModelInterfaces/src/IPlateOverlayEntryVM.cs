namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Layout entry drawing the shaded area of a sensor plate beneath the plate content (no devices, no menu).
    /// </summary>
    public interface IPlateOverlayEntryVM : IPlateLayoutEntryVM
    {
    }
}
