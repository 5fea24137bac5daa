/*
 * Adds a Task to the processing wait dialog that callers can await for the ImportPleaseWaitResult.
 */
using System.Threading.Tasks;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IImportPleaseWaitVM : IProcessingPleaseWaitVM, IDialogVM
    {
        Task<ImportPleaseWaitResult> Result { get; }
    }
}
