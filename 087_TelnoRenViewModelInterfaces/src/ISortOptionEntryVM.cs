using MotionCatalyst.Settings.Program;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// One entry in a sort-option list: a title shown to the user paired with the settings it
    /// applies.
    /// </summary>
    public interface ISortOptionEntryVM
    {
        /// <summary>
        /// Title for the sort option
        /// </summary>
        string Title { get; }

        /// <summary>
        /// StudentOrGroupSortSettings for the sort setting
        /// </summary>
        StudentOrGroupSortSettings StudentOrGroupSortSettings { get; }
    }
}
