/*
 * Holds two status panels, one for view port A and one for view port B.
 */
using System;

using ReactiveUI;

using Splat;

namespace TelnoRen.ViewModel.Interfaces;

public interface IViewPortStatusPanelVMs : IReactiveObject, IEnableLogger, IDisposable
{
    IViewPortStatusPanelVM ViewPortA { get; }
    IViewPortStatusPanelVM ViewPortB { get; }
}
