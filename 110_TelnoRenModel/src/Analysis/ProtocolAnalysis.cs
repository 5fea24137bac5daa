using System.Reactive.Linq;
using DynamicData.Kernel;
using LiquidState;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Providers;
using TelnoRen.Model.Analysis.States;
using TelnoRen.Model.Analysis.States.Existence;
using TelnoRen.Model.Analysis.States.Existence.Interfaces;
using CalculationStateEnum = TelnoRen.Model.Analysis.States.Existence.Interfaces.CalculationStateEnum;

namespace TelnoRen.Model.Analysis;

/// <summary>
/// Abstract base that makes protocol analyses ReactiveObjects, so derived types can raise
/// property-change notifications through ReactiveUI.
/// </summary>
public abstract class ProtocolAnalysis : ReactiveObject
{
    protected ProtocolAnalysis()
    {
    }
}
