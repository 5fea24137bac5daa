/*
 * Exposes a selectable plate version's display label and version number for binding.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IMotionPlateVersionSelectorVM
    {
        string FriendlyName { get; set; }
        int Version { get; set; }
    }
}
