/*
 * Shared base for pressure-and-stance data boxes. It fixes their titles and group, and leaves the
 * device layout, plate version, centre-of-pressure and pressure-pad views, sport, activity, data
 * and enabled state to subclasses. It also picks title branding from a pressure pad's
 * manufacturer. Dispose releases the class's own disposable group before the base class's cleanup,
 * and repeat calls return early.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using static MelraLin.Utils.Extensions.ObservableExtensions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.Entries;

public abstract class AnalysisEntryPressureAndStanceBase : AnalysisEntryBase,
    IAnalysisEntryPressureAndStanceBase
{
    /// <summary>
    /// Group of subscriptions owned at this level of the hierarchy; IsDisposed reports this group's
    /// state rather than the flag below.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    private bool _isDisposed;

    public abstract override DataBoxType Type { get; }
    public abstract DeviceLayoutSetting ActiveLayout { get; }
    public abstract ISensorPlateVersion SensorPlateVersion { get; }
    /// <summary>
    /// Unlike the other abstract members, this one has a protected setter, so a subclass may assign
    /// it after construction.
    /// </summary>
    public abstract IObservable<Optional<ICenterOfPressureView>> CoPView { get; protected set; }
    public abstract IObservable<Optional<IPressurePadView>> PressurePadView { get; }
    public abstract IObservable<SportEnum> Sport { get; }
    public abstract IObservable<ActivityEnum> Activity { get; }
    public abstract override IObservable<bool> HasData { get; }
    public abstract IObservable<bool> IsEnabled { get; }

    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block keeps the base cleanup and the flag running even if disposing the
        // group throws.
        try
        {
            _cd.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override IObservable<string> Title => Observable.Return("Pressure and Stance");

    public override IObservable<string> ShortTitle => Observable.Return("Pressure and Stance");

    public override IObservable<string> OrientationTitle => Observable.Return("");

    public override IObservable<string> Group => Observable.Return(DataBoxGroup.User.GetStringValue());

    public override bool IsDisposed => _cd.IsDisposed;

    /// <summary>
    /// Title branding for the pressure view shown: SensorEdge for a pad made by SensorEdge, the
    /// program's own branding otherwise (also when no view is available yet).
    /// </summary>
    protected static BrandingEnum GetDeviceBranding(Optional<IPressurePadView> pressurePadView)
    {
        // A missing optional, null view, null device version or null manufacturer each yields
        // null, which falls to the default branding. Otherwise the match ignores letter case, so
        // any casing of the name inside the manufacturer string selects the pad branding.
        var manufacturer = pressurePadView.HasValue ? pressurePadView.Value?.DeviceVersion?.PressurePadManufacturer : null;
        return manufacturer != null && manufacturer.Contains("SensorEdge", StringComparison.OrdinalIgnoreCase)
            ? BrandingEnum.SensorEdge
            : BrandingEnum.MotionCatalyst;
    }
}
