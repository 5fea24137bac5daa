/*
 * Declares a named sub view of a data box, with a flag marking it as the default selection.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxSubViewVM
    {
        string Name { get; }

        bool IsDefaultSelection { get; }
    }
}
