using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.State;

/// <summary>
/// Selected activity plus its ordinal within the current subject.
/// </summary>
public sealed record ActivityWithOrder
{
  public ActivityWithOrder(ActivityEnum activity, int order)
  {
    Activity = activity;
    Order = order;
  }

  /// <summary>
  /// Order stays 0 here, which cannot be told apart from an explicit order of 0.
  /// </summary>
  public ActivityWithOrder(ActivityEnum activity)
  {
    Activity = activity;
  }

  public ActivityEnum Activity { get; }

  public int Order { get; }
}
