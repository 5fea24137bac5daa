/*
 * A placeholder option with no name that always asks for a separator above it.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxOptionSeparatorVM : IDataBoxOptionVM
{
    public string Name => string.Empty;
    public bool HasSeparatorAbove => true;
    public bool IsEnabled { get; set; } = true;
}
