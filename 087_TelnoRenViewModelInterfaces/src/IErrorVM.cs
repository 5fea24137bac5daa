namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Error dialog content: a header and a text.
    /// </summary>
    public interface IErrorVM
    {
        string Header { get; set; }

        string Text { get; set; }
    }
}
