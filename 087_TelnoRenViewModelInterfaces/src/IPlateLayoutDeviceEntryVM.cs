namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Plate layout device entry VM
    /// </summary>
    public interface IPlateLayoutDeviceEntryVM<TIdentifier> : IPlateLayoutEntryVM
        where TIdentifier : class
    {
        /// <summary>
        /// Identifier of the device
        /// </summary>
        TIdentifier Identifier { get; }
    }
}
