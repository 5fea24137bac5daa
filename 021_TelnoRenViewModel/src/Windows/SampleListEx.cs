namespace TelnoRen.ViewModel.Windows
{
    /// <summary>
    /// Holds no members; nothing extends lists through this type.
    /// </summary>
    internal static class SampleListEx
    {
    }
}
