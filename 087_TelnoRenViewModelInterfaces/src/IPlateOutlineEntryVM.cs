namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Layout entry drawing the outline of a sensor plate above the plate content (no devices, no menu).
    /// </summary>
    public interface IPlateOutlineEntryVM : IPlateLayoutEntryVM
    {
    }
}
