/*
 * Holds the shared pressure distribution settings, exposed as PressureDistributionSettings on
 * IDataVisualsSettingsVM: arrow size, color, a color toggle, visibility and a transparency entry.
 */
using System.Windows.Media;
using ReactiveUI;
using System.Reactive.Linq;
using System;
using System.Reactive.Disposables;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI.SourceGenerators;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution
{
    public interface IPressureDistributionSettingsVM : IReactiveObject, IDisposable
    {
        DataVisualsArrowSizeEnum ArrowSize { get; set; }

        Color Color { get; set; }

        bool IsColorToggleButtonChecked { get; set; }

        bool ShowPressureDistribution { get; set; }

        /// <summary>
        /// The property itself is get-only, so the transparency value is edited through the
        /// SettingsEntryIntVM it returns.
        /// </summary>
        SettingsEntryIntVM Transparency { get; }
    }
}
