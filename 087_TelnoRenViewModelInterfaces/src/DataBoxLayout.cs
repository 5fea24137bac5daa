namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Size options for a data box.
/// </summary>
public enum DataBoxLayout
{
    Small,
    Medium,
    Large
}
