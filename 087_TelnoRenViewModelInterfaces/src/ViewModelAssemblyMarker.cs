namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Names this assembly (TelnoRen.ViewModel.Interfaces) for assembly scans: the view-model registration
/// (071 ViewModelConfiguration) registers the factories declared here through
/// <c>typeof(ViewModelAssemblyMarker).Assembly</c>.
/// </summary>
public static class ViewModelAssemblyMarker
{
}
