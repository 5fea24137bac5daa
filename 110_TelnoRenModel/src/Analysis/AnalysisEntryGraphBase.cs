/*
 * Defines the abstract base for graph entries, which adds a list of graphs plus playback state and
 * duration streams to the common entry base. It also defines the concrete graph description used
 * in that list. A graph has a name, its parameters and optional left and right value series.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.TimeLine;
using System;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis
{
  public abstract class AnalysisEntryGraphBase
    : AnalysisEntryBase
      , IAnalysisEntryGraphBase
  {
    public abstract IObservableList<IAnalysisEntryGraphEntry> Graphs { get; } 
    public abstract IObservable<TimeLineState> State { get; }
    public abstract IObservable<TimeSpan> Duration { get; }

    protected AnalysisEntryGraphBase()
    {

    }

  }

  public class AnalysisEntryGraphEntry : IAnalysisEntryGraphEntry
  {

    /// <summary>
    /// Only graphParams is required. A missing series becomes a stream that emits None once.
    /// SupportsTwoPlots is true only when both series were passed: supplying only valuesLeft yields
    /// false, and ValuesRight then emits a single None.
    /// </summary>
    public AnalysisEntryGraphEntry(string name,
      IObservable<Optional<GraphParams>> graphParams,
      IObservable<Optional<IUnitValue[]>> valuesLeft = null,
      IObservable<Optional<IUnitValue[]>> valuesRight = null,
      bool isDefaultSelection = false)
    {
      Name = name;
      GraphParams = graphParams ?? throw new ArgumentNullException(nameof(graphParams));
      ValuesLeft = valuesLeft ?? Observable.Return(Optional.None<IUnitValue[]>());
      ValuesRight = valuesRight ?? Observable.Return(Optional.None<IUnitValue[]>());
      SupportsTwoPlots = valuesLeft != null && valuesRight != null;
      IsDefaultSelection = isDefaultSelection;
    }

    public string Name { get; }
    public IObservable<Optional<GraphParams>> GraphParams { get; }
    public virtual bool SupportsTwoPlots { get; }
    public IObservable<Optional<IUnitValue[]>> ValuesLeft { get; }
    public IObservable<Optional<IUnitValue[]>> ValuesRight { get; }
    public bool IsDefaultSelection { get; }
  }
}
