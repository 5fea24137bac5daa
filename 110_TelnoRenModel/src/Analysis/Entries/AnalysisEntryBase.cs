/*
 * Gives analysis entries a shared base: the constructor bumps a process-wide instance counter and
 * creates a warnings stack, and Dispose undoes both once.
 */
using MelraLin.MotionCatalyst.DomainModel;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Analysis entry that every analysis class should inherit
/// </summary>
public abstract class AnalysisEntryBase : IAnalysisEntry,
                                          IDisposable,
                                          ICancelable
{
    /// <summary>
    /// Counts entries constructed but not yet disposed, changed atomically so any thread may
    /// construct or dispose.
    /// </summary>
    private static int _instanceCount;

    private bool _isDisposed;

    protected readonly WarningsStack WarningsStackSource;

    public abstract DataBoxType Type { get; }

    public static int InstanceCount => _instanceCount;

    public virtual IObservable<bool> IsEnabled { get; } = Observable.Return( true );

    public IObservable<BrandingEnum> BrandingTitle { get; set; } = Observable.Return( BrandingEnum.MotionCatalyst );

    protected AnalysisEntryBase()
    {
        Interlocked.Increment( ref _instanceCount );
        // One object fills both members: subclasses push warnings through the field, while
        // consumers see the interface view.
        Warnings = WarningsStackSource = new WarningsStack();
    }

    public abstract IObservable<bool> HasData { get; }
    public abstract IObservable<string> Title { get; }
    public abstract IObservable<string> ShortTitle { get; }
    public abstract IObservable<string> OrientationTitle { get; }
    public abstract IObservable<string> Group { get; }
    public abstract bool IsDisposed { get; }

    public IAnalysisEntryWarningsStack Warnings { get; }

    public virtual void Dispose()
    {
        // Repeat calls do nothing, so the counter drops only once per instance.
        if ( _isDisposed ) return;
        try
        {
            Interlocked.Decrement( ref _instanceCount );
            WarningsStackSource.Dispose();
        }
        finally
        {
            // Set in finally so a throwing stack disposal still marks the entry disposed.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// One mutable value shared by every entry.
    /// </summary>
    public static TimeSpan CombineDataThrottle = TimeSpan.FromMilliseconds( 500 );
}
