/*
 * Declares the base that the bool, enum and group options extend: an enabled flag, a name, and
 * whether a separator sits above the option.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxOptionVM
    {
        bool IsEnabled { get; set; }

        string Name { get; }

        bool HasSeparatorAbove { get; }
    }
}
