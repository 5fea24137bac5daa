/*
 * Declares an intrinsics-correction view model that reports a calibration dated at construction;
 * the flags start false and the command null.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.Model.Interfaces.Platform;
using static TelnoRen.Model.Interfaces.Platform.Loc;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraSettingsEntryIntrinsicsCorrectDesignVM : ICameraSettingsEntryIntrinsicsCorrectVM
{
   public CameraSettingsEntryIntrinsicsCorrectDesignVM()
   {
   }

   public bool ShowGrid { get; set; }
   public bool Enable { get; set; }
   public bool IsCalibrating { get; set; }
   public bool HasCalibration { get; } = true;
   /// <summary>
   /// CalibrationDate and CalibrationDateString each read DateTime.Now once at construction, so the
   /// two may differ slightly.
   /// </summary>
   public DateTime? CalibrationDate { get; } = DateTime.Now;
   public string CalibrationDateString { get; } = Service.FormatDate(DateTime.Now);
   public ICommand ResetToDefaultsCommand { get; set; }
}
