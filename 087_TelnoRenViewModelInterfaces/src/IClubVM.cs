/*
 * Minimal contract that exposes only a read-only Name string.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IClubVM
    {
        string Name { get; }
    }
}
