/*
 * Builds an AnalysisEntryGraphMultipleForces from fakes and checks that its only graph emits graph
 * values. Sport, activity, unit system and bookmarks each emit one value through
 * Observable.Return, and so do the optional analysis inputs, which mostly emit None. The timeline
 * state and time span inputs never emit. ImmediateSchedulers is passed to the entry, and the test
 * records whatever the graph's GraphValues stream pushes.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Tests.TelnoRenViewModel;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The multiple-forces box shows the values its entry computes once every input has emitted.
/// </summary>
public sealed class AnalysisEntryGraphMultipleForcesTests
{
    [Fact]
    public async Task GraphEntryGetsTheComputedValues()
    {
        // The same center-of-pressure fake fills two constructor parameters, the fifth and the
        // last, so both read one CenterOfPressure stream that emits None once.
        var cop = Fake.Of<ICenterOfPressureAnalysis>(("CenterOfPressure", Observable.Return(Optional<ICenterOfPressureView>.None).CastToNonBlocking()));
        // The torque fake reports a layout name but no samples. It is the single view exposed by
        // the ITorquePersonZAnalysis fake below.
        var torqueView = Fake.Of<ITorquePersonView>(("LayoutName", "Combined Plate"), ("Samples", Observable.Return(Optional<IReadOnlyList<TimeSample<Torque>>>.None)));
        // ForceWithLayout is an empty array, so the entry gets no force plate views. Timeline
        // state and time span use Observable.Never, so any graph value must be produced without
        // them.
        var entry = new AnalysisEntryGraphMultipleForces(
            Fake.Of<ITakeDataView>(("Sport", Observable.Return(SportEnum.Golf).CastToNonBlocking()), ("Activity", Observable.Return(ActivityEnum.Swing).CastToNonBlocking()), ("ForceWithLayout", Array.Empty<IForcePlateView>())),
            Fake.Of<IPersonWeightAnalysis>(("PersonWeight", Observable.Return(Optional<Mass>.None))),
            Fake.Of<IBookmarksModel>(("Bookmarks", Observable.Return(new BookmarkList()))),
            new ImmediateSchedulers(),
            cop,
            Fake.Of<IAngularMomentumAnalysis>(("AngularMomentum", Observable.Return(Optional<AngularMomentumView>.None))),
            Fake.Of<IInitialCenterOffMassAnalysis>(("InitialCenterOfMass", Observable.Return(default(Length3)))),
            Fake.Of<IVerticalVelocityAnalysis>(("VerticalVelocityView", Observable.Return(Optional<IVerticalVelocityView>.None))),
            Fake.Of<ITorquePersonZAnalysis>(("Views", new[] { torqueView })),
            Observable.Return(UnitSystemType.Metric),
            Observable.Never<TimeLineState>(),
            Observable.Never<TimeSpan>(),
            Fake.Of<IAnalysisViewModeModel>(),
            AnalysisEntryTypes.Empty(),
            cop);
        var values = new List<Optional<GraphValues[]>>();
        // Single() throws unless the entry exposes exactly one graph. The subscription is disposed
        // when the method returns.
        using var subscription = entry.Graphs.Items.Single().GraphValues.Subscribe(values.Add);
        // Only the arrival of a first value is awaited; its content is not inspected.
        await Wait.Until(() => values.Count > 0);
    }
}
