/*
 * Holds the hotkey bindings split into global, playback and capture sets, each exposed through a
 * read-only view.
 */
using TelnoRen.ViewModel.Interfaces.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel
{
    internal sealed class HotkeyConfig
    {
        public HotkeyConfig(IList<HotkeyInfo> global, IList<HotkeyInfo> playback, IList<HotkeyInfo> capture)
        {
            // ReadOnlyCollection wraps rather than copies, so later edits to the passed list still
            // show through.
            Global = new ReadOnlyCollection<HotkeyInfo>(global);
            Playback = new ReadOnlyCollection<HotkeyInfo>(playback);
            Capture = new ReadOnlyCollection<HotkeyInfo>(capture);
        }

        public IReadOnlyCollection<HotkeyInfo> Global { get; }
        public IReadOnlyCollection<HotkeyInfo> Playback { get; }
        public IReadOnlyCollection<HotkeyInfo> Capture { get; }
    }
}
