/*
 * Provides the shared base for analysis entries: a warnings source whose list is exposed as
 * Warnings, a disposed flag, and a helper that drives the empty plate warning from the person
 * weight. Subclasses supply the type, data availability, layout, plate version and title.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.Model.ProgramSettings.Program;

// ReSharper disable ConstantConditionalAccessQualifier

namespace TelnoRen.Model.Analysis
{
  public abstract class AnalysisEntryBase : IAnalysisEntry
  {
    /// <summary>
    /// Static and not readonly, so one value is shared by every subclass and a change to it affects
    /// all of them.
    /// </summary>
    protected internal static TimeSpan CombineDataThrottle = TimeSpan.FromMilliseconds(500);
    protected readonly StandardWarningsSource WarningsSource = new StandardWarningsSource();
    private bool _isDisposed;

    protected AnalysisEntryBase()
    {
    }

    public abstract DataBoxType Type { get; }
    public ReadOnlyObservableCollection<string> Warnings => WarningsSource.Warnings;
    public abstract IObservable<bool> HasData { get; }
    public bool IsDisposed { get { return _isDisposed; } }

    /// <summary>
    /// Runs at most once; the flag is set even if an override's work throws.
    /// </summary>
    public virtual void Dispose()
    {
      if (_isDisposed) return;
      try
      {

      }
      finally
      {
        _isDisposed = true;
      }
    }

    /// <summary>
    /// Shows the empty plate warning while the weight is missing or below
    /// PersonWeightConstants.MinimumPersonWeight, and clears it otherwise. The caller owns the
    /// returned subscription and must dispose it to stop updates.
    /// </summary>
    protected IDisposable GenerateNoPersonWeightWarning(IPersonWeightAnalysis weightAnalysis)
    {
      return weightAnalysis.PersonWeight
        .Subscribe(w => WarningsSource.ShowEmptyPlateWarning = !w.HasValue || w.Value < PersonWeightConstants.MinimumPersonWeight);
    }

    public abstract DeviceLayoutSetting ActiveLayout { get; }
    public abstract ISensorPlateVersion SensorPlateVersion { get; }
    public abstract IObservable<string> Title { get; }
  }
}
