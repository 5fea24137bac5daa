/*
 * Pairs a settable file name with a settable humanized explanation of an import or export error.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IImportExportErrorVM
    {
        string Filename { get; set; }

        string HumanizedExplanation { get; set; }
    }
}
