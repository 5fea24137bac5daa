/*
 * Base type for protocol analyses that gives them ReactiveUI change notification.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using LiquidState;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Analysis;

public abstract class ProtocolAnalysis : ReactiveObject
{
    protected ProtocolAnalysis()
    {
    }
}
