/*
 * Drives force plate assignment for a station. It covers automatic assignment with cancel and
 * clear, manual assignment from available plates, per-slot assignment, and pressure pad
 * assignment. A slot detection flow has its own phase, position counters, overlay state and cancel
 * command. Slot and group lists, with get-only flags and texts, tell the view which sections to
 * show and why controls are disabled. The entry is disposable.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface IPlateAssignmentVM : IDisposable
    {
        bool IsAssigningPlates { get; }

        ICommand AssignPlatesCommand { get; }

        ICommand CancelAssignPlatesCommand { get; }

        ICommand ClearPlatesCommand { get; }

        /// <summary>
        /// Plate names in this list may be null.
        /// </summary>
        ReadOnlyObservableCollection<string?> AvailableForcePlates { get; }

        ICommand ManualAssignPlateCommand { get; }

        ICommand RemovePlateCommand { get; }

        IReadOnlyList<PlateSlotAssignment> PlateSlots { get; }

        bool AreAllSlotsFilled { get; }

        SlotDisplayMode SlotDisplayMode { get; }

        /// <summary>
        /// Unlike the other commands, AssignToSlotCommand is a ReactiveCommand typed by a
        /// PlateSlotAssignment parameter and a Unit result, so callers pass the slot directly.
        /// </summary>
        ReactiveCommand<PlateSlotAssignment, Unit> AssignToSlotCommand { get; }

        bool ExcessPlatesDetected { get; }

        IReadOnlyList<SlotDeviceOption> SlotDeviceOptions { get; }

        IReadOnlyList<SlotDeviceOption> PressurePadSlotOptions { get; }

        IReadOnlyList<StationSlotGroup> AllStationSlotGroups { get; }

        bool IsStationFullyAssigned { get; }

        string DisabledReasonText { get; }

        AssignDetectPhase DetectPhase { get; }

        int DetectPositionIndex { get; }

        int DetectTotalPositions { get; }

        int DetectCompletedPositions { get; }

        ICommand AssignPressurePadsCommand { get; }

        ICommand StartSlotDetectionCommand { get; }

        ICommand CancelSlotDetectionCommand { get; }

        DetectionOverlayState DetectionOverlayState { get; }

        StatusSeverity? MismatchSeverity { get; }

        bool ShowPositionAssignmentSection { get; }

        bool ShowManualAssignmentDropdowns { get; }

        string ManualAssignmentEmptyStateText { get; }
    }
}
