/*
 * Describes one data box entry that can be chosen, by its DataBoxType and by name, group, short
 * name and orientation title strings, with reactive property notification.
 */
using MotionCatalyst.Settings.Gui;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxEntryVM : IReactiveObject
    {
        DataBoxType Type { get; }

        string Name { get; }

        string Group { get; }

        string ShortName { get; }

        string OrientationTitle { get; }
    }
}
