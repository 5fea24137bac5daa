/*
 * Declares a shaft fitting data box. It exposes a suggested PelviRaShaftDescription with read-only
 * metric cards, a body weight value and unit with a save command, bookmark controls, the current
 * ShaftFittingStageEnum stage, logo and wide-info flags, and a run command.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxShaftFittingVM : IDataBoxVM, IReactiveObject, IDisposable
    {
        bool BookmarksShowSetButton { get; set; }
        ICommand BookmarksSetCommand { get; }
        PelviRaShaftDescription SuggestedShaft { get; }
        ReadOnlyObservableCollection<IKeyMetricCardItemVM> SuggestedShaftMetrics { get; }
        string BodyWeightUnit { get; }
        /// <summary>
        /// The value is nullable, so consumers must handle a missing body weight.
        /// </summary>
        double? BodyWeightValue { get; }
        ICommand BodyWeightSaveCommand { get; }
        ShaftFittingStageEnum CurrentStage { get; }
        bool ShowLogo { get; }
        bool ShowWideInfo { get; }
        ICommand RunCommand { get; }
    }
}
