/*
 * Represents one station tab with the name and optional handedness given to the constructor and a
 * fresh random identifier. All other members are constants or empty collections, and both refresh
 * methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

/// <summary>
/// Design-time station tab for dual-station providing fake plate assignments.
/// </summary>
internal sealed class StationTabDesignVM : IStationTabVM
{
    public Guid StationId { get; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public Handedness? Handedness { get; set; }
    public string DisplayName { get; }
    public string SensorPlateVersionName { get; } = "SC2 9090";
    public string DeviceLayoutName { get; } = "—";
    /// <summary>
    /// Wraps a private empty collection that nothing else references, so it stays empty; the same
    /// holds for the pressure-pad list.
    /// </summary>
    public ReadOnlyObservableCollection<string> AssignedForcePlates { get; } =
        new(new ObservableCollection<string>());
    public ReadOnlyObservableCollection<string> AssignedPressurePads { get; } =
        new(new ObservableCollection<string>());
    public string SummaryText { get; } = "2 force plates, 1 pressure pad";
    public bool HasAssignedDevices { get; } = true;
    /// <summary>
    /// Never assigned, so this property and CalibrationStaleness hold their enum defaults.
    /// </summary>
    public StationReadiness Readiness { get; }
    public CalibrationStaleness CalibrationStaleness { get; }
    public IReadOnlyList<PlateSlotAssignment> ForcePlateSlots { get; } = Array.Empty<PlateSlotAssignment>();
    public string CalibrationWarningText { get; } = string.Empty;

    public ICommand ConfigureCommand { get; } = ReactiveCommand.Create(() => { });

    public StationTabDesignVM(string name, Handedness? handedness)
    {
        Name = name;
        Handedness = handedness;
        // A new Guid for each instance, so two tabs built with the same name still differ by
        // StationId.
        StationId = Guid.NewGuid();
        // Copied once at construction; later changes to Name do not update DisplayName.
        DisplayName = name;
    }

    public void RefreshAssignedPlates() { }

    public void RefreshReadiness() { }
}
