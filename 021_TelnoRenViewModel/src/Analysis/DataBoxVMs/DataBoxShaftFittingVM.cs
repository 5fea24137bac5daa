/*
 * Backs a shaft fitting data box whose values come from ObservableAsPropertyHelper fields: current
 * stage, suggested shaft with its key metric cards, and logo and wide-info visibility. It also
 * passes body weight unit, value and save command straight through from a body weight viewport
 * view model. The bookmarks view model pushes its open state through IsOpenChanged, which decides
 * whether the set-bookmarks button shows. Dispose detaches that handler before releasing the
 * helpers and the disposable group.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxShaftFittingVM : BaseDataBoxVM, IDataBoxShaftFittingVM
{
    #region Private Fields

    private const string Title = "Shaft Fitting";

    private bool _isDisposed;

    private readonly DisposableGroup _cds;

    #endregion
    #region Commands

    private readonly ICommand _bookmarksSetCommand;
    private readonly ICommand _runCommand;
    #endregion
    #region ViewModels

    private readonly IBookmarksVM _bookmarksVM;
    private readonly IBodyweightViewPortVM _bodyWeightViewPortVM;

    #endregion

    #region Properties
    private readonly ObservableAsPropertyHelper<bool> _showLogoProp;
    private readonly ObservableAsPropertyHelper<ShaftFittingStageEnum> _currentStageProp;
    private readonly ObservableAsPropertyHelper<PelviRaShaftDescription> _suggestedShaftProp;
    private readonly ObservableAsPropertyHelper<ReadOnlyObservableCollection<IKeyMetricCardItemVM>> _suggestedShaftMetricsProp;
    private readonly ObservableAsPropertyHelper<bool> _showWideInfoProp;

    public override bool HasHelp => true;

    public override string Name => Title;

    #region Data boxes
    [Reactive] public override bool ShowRerunButton { get; set; }
    public ICommand RunCommand => _runCommand;
    public override bool ShowInfoButton => false;
    public bool ShowLogo => _showLogoProp.Value;
    public bool ShowWideInfo => _showWideInfoProp.Value;
    public ShaftFittingStageEnum CurrentStage => _currentStageProp.Value;
    public PelviRaShaftDescription SuggestedShaft => _suggestedShaftProp.Value;
    public ReadOnlyObservableCollection<IKeyMetricCardItemVM> SuggestedShaftMetrics => _suggestedShaftMetricsProp.Value;
    [Reactive] public bool BookmarksShowSetButton { get; set; }
    public ICommand BookmarksSetCommand => _bookmarksSetCommand;
    /// <summary>
    /// Rerun and Run are the same command instance, so both buttons trigger identical work.
    /// </summary>
    public override ICommand RerunCommand => _runCommand;
    /// <summary>
    /// These three members read the body weight view model on each access; this class raises no
    /// change notification for them.
    /// </summary>
    public string BodyWeightUnit => _bodyWeightViewPortVM.BodyweightUnit;
    public double? BodyWeightValue => _bodyWeightViewPortVM.EditBodyweightValue;
    public ICommand BodyWeightSaveCommand => _bodyWeightViewPortVM.SaveNewBodyweightCommand;
    #endregion

    #endregion

    /// <summary>
    /// The button is the inverse of the reported state: while bookmarks are open (true) the set
    /// button is hidden, and it shows when they close.
    /// </summary>
    private void HandleBookmarksUnlocked(bool value) => BookmarksShowSetButton = !value;

    public override void Dispose()
    {
        // Guard that makes a second Dispose call a no-op.
        if (_isDisposed) return;
        try
        {
            // Unsubscribing first stops the bookmarks view model from calling back into this
            // instance while the rest is torn down.
            _bookmarksVM.IsOpenChanged -= HandleBookmarksUnlocked;
            _showLogoProp.Dispose();
            _showWideInfoProp.Dispose();
            _currentStageProp.Dispose();
            _suggestedShaftProp.Dispose();
            _suggestedShaftMetricsProp.Dispose();
            _cds.Dispose();
        }
        finally
        {
            // The finally block disposes the base and sets the flag even if a helper throws, so
            // the exception still propagates but later Dispose calls return at once.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
