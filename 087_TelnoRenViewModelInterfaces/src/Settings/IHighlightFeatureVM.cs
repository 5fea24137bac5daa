/*
 * Describes one highlighted feature, keyed by a group and an optional subject, with a hidden flag.
 */
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IHighlightFeatureVM
{
    string Group { get; set; }
    string? Subject { get; set; }
    bool Hidden { get; set; }
}
