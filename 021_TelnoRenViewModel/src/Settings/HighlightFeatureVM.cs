/*
 * Plain holder for one highlight feature's group, subject and hidden flag. Its setters raise no
 * change notifications.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings;

public sealed class HighlightFeatureVM : ReactiveObject, IHighlightFeatureVM
{
    public string Group { get; set; }
    public string Subject { get; set; }
    public bool Hidden { get; set; }
}
