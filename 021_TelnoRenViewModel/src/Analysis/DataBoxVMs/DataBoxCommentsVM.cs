/*
 * Data box view model holding a single editable comment text under the fixed name "Comments", with
 * help enabled. Text raises change notifications for binding, and disposal is guarded so that
 * repeated calls do nothing.
 */
using MelraLin.Video.Core.Metadata;
using MelraLin.Video.Core.Metadata.Collections;
using MelraLin.Video.Core.Metadata.Keys;
using MelraLin.Video.Core.Metadata.Keys.Standard;
using MelraLin.DomainModel;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.FeatureFlags.Flags;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Collections;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.Poi;
using TelnoRen.ViewModel.Analysis.Poi.Events;
using TelnoRen.ViewModel.Analysis.Poi.Events.Phases;
using TelnoRen.ViewModel.Analysis.Poi.Standard;
using TelnoRen.ViewModel.Analysis.Poi.Standard.ClubHead;
using TelnoRen.ViewModel.Analysis.Poi.Standard.Hands;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.FeatureFlags;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.Poi.Events;
using TelnoRen.ViewModel.Interfaces.Filter;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxCommentsVM : BaseDataBoxVM, IDataBoxCommentsVM
{
    /// <summary>
    /// Public constant, also returned by Name.
    /// </summary>
    public const string Title = "Comments";

    #region Private Fields

    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();

    #endregion

    public override bool HasHelp => true;

    public override string Name => Title;

    /// <summary>
    /// RaiseAndSetIfChanged only stores and notifies when the new value differs from the current
    /// one.
    /// </summary>
    public string Text
    {
        get => _text;
        set => this.RaiseAndSetIfChanged(ref _text, value);
    }
    /// <summary>
    /// Starts as null until it is first set.
    /// </summary>
    private string _text;

    /// <summary>
    /// A second call returns at once. The finally block makes sure base disposal runs and the flag
    /// is set, even if disposing the group throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
