namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Graph data box of the vertical force derived from the pressure pad.
    /// </summary>
    public interface IDataBoxVerticalForceByPressureVM : IDataBoxGraphVM
    {
    }
}
