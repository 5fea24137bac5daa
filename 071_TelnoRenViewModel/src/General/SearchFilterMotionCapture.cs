/*
 * Keeps takes whose motion capture flag equals the checked flag, so false selects takes without
 * motion capture rather than all takes.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed class SearchFilterMotionCapture(bool isHasMotionCaptureChecked) : ISearchFilter
    {
        public bool IsHasMotionCaptureChecked { get; } = isHasMotionCaptureChecked;

        public bool Equals(ISearchFilter? other)
        {
            // Unequal for any other filter type, because the lifted comparison with null is false.
            return IsHasMotionCaptureChecked == (other as SearchFilterMotionCapture)?.IsHasMotionCaptureChecked;
        }

        public bool FilterVM(IExplorerTakeVM vm)
        {
            return vm.HasMotionCapture == IsHasMotionCaptureChecked;
        }

        public string FilterGroupId => "motion capture filter";
    }
}
