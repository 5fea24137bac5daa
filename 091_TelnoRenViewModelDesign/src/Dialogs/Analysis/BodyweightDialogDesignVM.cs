/*
 * Supplies a bodyweight dialog model fixed at the initial weighing state, with a sample student
 * name and no commands.
 */
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;


namespace TelnoRen.ViewModel.Design.Dialogs.Analysis
{
    public sealed class BodyweightDialogDesignVM : ViewModelDialogBase, IBodyweightDialogVM
    {
        public BodyweightDialogDesignVM()
        {
            StudentName = "Fake Student";
            // Zero progress pairs with the Initialized stage so the bar starts empty.
            WeighingProgress = 0.0;
            WeighingStage = WeighingStageEnum.Initialized;
            // Both commands are left null, so the model supplies no action for either one.
            CloseDialogAndOverrideCommand = null;
            ExitCaptureCommand = null;
        }

        /// <summary>
        /// These are get-only auto-properties, so the constructor values stay for the object's
        /// whole lifetime.
        /// </summary>
        public string StudentName { get; }
        public double WeighingProgress { get; }
        public WeighingStageEnum WeighingStage { get; }
        public ICommand CloseDialogAndOverrideCommand { get; }
        public ICommand ExitCaptureCommand { get; }

        public void Dispose()
        {
        }
    }
}
