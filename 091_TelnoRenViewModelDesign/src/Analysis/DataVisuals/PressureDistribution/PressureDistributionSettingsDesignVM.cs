/*
 * Holds the pressure-distribution settings as plain auto-properties with no initial values, so the
 * arrow size is its enum's default member, the colour is an all-zero ARGB value (fully
 * transparent), and both flags start false.
 */
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.PressureDistribution;

public sealed class PressureDistributionSettingsDesignVM: ReactiveObject, IPressureDistributionSettingsVM
{
    public DataVisualsArrowSizeEnum ArrowSize { get; set; }

    public Color Color { get; set; }

    public bool IsColorToggleButtonChecked { get; set; }

    public bool ShowPressureDistribution { get; set; }

    public SettingsEntryIntVM Transparency { get; set; }

    public void Dispose()
    {
    }
}
