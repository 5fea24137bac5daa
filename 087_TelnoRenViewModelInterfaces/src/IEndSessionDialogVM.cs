/*
 * Declares a dialog with five commands: keep all swings, keep touched swings, keep rated
 * recordings, delete all swings, or cancel. It also exposes a State string and a read-only
 * EndSessionResultEnum Result.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IEndSessionDialogVM : IDialogVM
    {
        string State { get; }

        System.Windows.Input.ICommand KeepAllSwingsCommand { get; }

        System.Windows.Input.ICommand KeepTouchedSwingsCommand { get; }

        System.Windows.Input.ICommand DeleteAllSwingsCommand { get; }

        System.Windows.Input.ICommand CancelCommand { get; }

        System.Windows.Input.ICommand KeepRatedRecordingsCommand {  get; }

        /// <summary>
        /// This is the same type that the ShowEndSessionDialog callback in IChangeStudentOrGroupVM
        /// accepts.
        /// </summary>
        MelraLin.MotionCatalyst.DomainModel.EndSessionResultEnum Result { get; }
    }
}
