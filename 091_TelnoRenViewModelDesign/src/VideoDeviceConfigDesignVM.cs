/*
 * Builds a video-device configuration view model filled for design views: the constructor turns on
 * the PointGrey, Prosilica GigE, DirectShow and UEye type flags, attaches new design instances for
 * the filter and camera-specific entries, and picks a random camera angle. Entries not assigned
 * there or by initializers, such as PixelFormatVM, TemporalDenoiseVM, ProsilicaVM and PointGreyVM,
 * stay null. Save finishes at once without storing anything, and Dispose is passed on only to the
 * Halcon and debug-camera children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using TelnoRen.ViewModel.Design.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Windows;
using ICameraSettingsEntryPointGreyConfigVM = TelnoRen.ViewModel.Interfaces.ICameraSettingsEntryPointGreyConfigVM;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel.Design;

public class VideoDeviceConfigDesignVM : IVideoDeviceConfigVM
{
   public VideoDeviceConfigDesignVM()
   {
      // These four flags plus IsGenICamType start true; IsHalconType is never assigned and stays
      // false.
      IsPointGreyType = true;
      IsProsilicaGigEType = true;
      IsDirectShowType = true;
      IsUEyeType = true;

      RegionOfInterestImplemented = true;

      DirectShowVM = new CameraSettingsEntryDirectShowConfigDesignVM();
      UEyeVM = new CameraSettingsEntryUEyeDesignVM();
      GenICamVM = new CameraSettingsEntryGenICamDesignVM();
      MirrorRotateVM = new CameraSettingsEntryMirrorRotateDesignVM();
      CropVM = new CameraSettingsEntryCropDesignVM();
      SharpeningVM = new CameraSettingsEntrySharpeningDesignVM();
      GammaVM = new CameraSettingsEntryGammaDesignVM();
      ColorSaturationVM = new CameraSettingsEntryColorSaturationDesignVM();
      IntrinsicsCorrectVM = new CameraSettingsEntryIntrinsicsCorrectDesignVM();
      DetectArucoVM = new CameraSettingsEntryDetectArucoDesignVM();
      DenoiseVM = new CameraSettingsEntryDenoiseDesignVM();
      RawDenoiseVM = new CameraSettingsEntryRawDenoiseDesignVM();
      HalconVM = new CameraConfigSettingsHalconDesignVM();
      DebugCamVM = new CameraConfigSettingsDebugCamDesignVM();

      // Unknown is dropped from the choices, so the random pick below can never land on it.
      AvailableCameraAngles = Enum.GetValues<CameraAngleEnum>().ExceptOne(CameraAngleEnum.Unknown).ToList();
      // IsCameraAngleSet is computed once from this pick and has no setter, so it does not follow
      // later assignments to CameraAngle.
      CameraAngle = AvailableCameraAngles.GetRandomElement();
      // NotSet stays in the list, so this flag can come out false and the unset state also gets
      // shown.
      IsCameraAngleSet = CameraAngle != CameraAngleEnum.NotSet;

      // VideoDelayMilliSeconds is nullable; assigning 50 gives the delay a non-null sample value.
      VideoDelayMilliSeconds = 50;
   }

   public string TypeName => VideoSource.Type.ToFriendlyName();

   public ICameraRoiSettingsVM CameraRoiSettingsVM { get; private set; }

   public ICameraSettingsEntryGenICamVM GenICamVM { get; }

   public ICameraSettingsEntryPixelFormatVM PixelFormatVM { get; set; }

   public ICameraSettingsEntryDenoiseVM DenoiseVM { get; }

   public ICameraSettingsEntryTemporalDenoiseVM TemporalDenoiseVM { get; set; }

   public ICameraSettingsEntryRawDenoiseVM RawDenoiseVM { get; }

   public ICameraSettingsEntryDenoiseChromaGuidedVM DenoiseChromaGuidedVM { get; set; }

   public ICameraSettingsEntryColorCorrectionMatrixVM ColorCorrectionMatrixVM { get; set; }

   public ICameraSettingsEntryDemosaicVM DemosaicVM { get; set; }

   public ICameraSettingsEntryWhiteBalanceVM WhiteBalanceVM { get; set; }

   public ICameraSettingsEntryUnsharpV2VM SharpenUnsharpV2VM { get; set; }

   public ICameraSettingsEntrySharpenGuidedDetailEnhanceVM SharpenGuidedDetailEnhanceVM { get; set; }

   public ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM SharpenAdaptiveEdgeAwareVM { get; set; }

   public bool UseF16Processing { get; set; }

   /// <summary>
   /// IsRawMode starts true here, unlike UseF16Processing and ShowEdgesEnabled, which start false.
   /// </summary>
   public bool IsRawMode { get; set; } = true;

   public bool ShowEdgesEnabled { get; set; }

   public FilterModeLevel FilterMode { get; set; }

   /// <summary>
   /// Both filter-mode flags are recomputed from FilterMode on each read; the &gt;= test compares
   /// underlying enum values, so it depends on the declared order of FilterModeLevel.
   /// </summary>
   public bool IsAdvancedOrHigher => FilterMode >= FilterModeLevel.Advanced;

   public bool IsGuruMode => FilterMode == FilterModeLevel.Guru;

   public int? VideoDelayMilliSeconds { get; set; }

   public bool IsCameraAngleSet { get; }

   public ICameraSettingsEntryMirrorRotateVM MirrorRotateVM { get; }

   public ICameraSettingsEntryHalconConfigVM HalconVM { get; }
   public ICameraSettingsEntryDebugCamConfigVM DebugCamVM { get; }

   public bool IsHalconType { get; private set; }

   public ICameraSettingsEntryGammaVM GammaVM { get; }
   public ICameraSettingsEntryColorSaturationVM ColorSaturationVM { get; }
   public ICameraSettingsEntryIntrinsicsCorrectVM IntrinsicsCorrectVM { get; }
   public ICameraSettingsEntryDetectArucoVM DetectArucoVM { get; }

   public VideoSource VideoSource { get; set; }

   public IVideoDevice VideoDevice { get; set; }

   public bool IsGenICamType { get; } = true;

   public CameraAngleEnum CameraAngle { get; set; }
   public List<CameraAngleEnum> AvailableCameraAngles { get; }

   public ICameraSettingsEntryDebugVM DebugVM { get; set; }
   /// <summary>
   /// ToneMapSimpleVM and LocalToneMapVM are created by initializers, which run before the
   /// constructor body.
   /// </summary>
   public ICameraSettingsEntryToneMapSimpleVM ToneMapSimpleVM { get; } = new CameraSettingsEntryToneMapSimpleDesignVM();
   public ICameraSettingsEntryLocalToneMapVM LocalToneMapVM { get; } = new CameraSettingsEntryLocalToneMapDesignVM();

   /// <summary>
   /// Save returns an already completed task, so awaiting it finishes at once and nothing is
   /// written.
   /// </summary>
   public Task Save() => Task.CompletedTask;

   //DirectShow
   public bool IsDirectShowType { get; }

   public ICameraSettingsEntryDirectShowConfigVM DirectShowVM { get; }

   //Prosilica
   public bool IsProsilicaGigEType { get; }

   public bool RegionOfInterestImplemented { get; }

   public ICameraSettingsEntryProsilicaConfigVM ProsilicaVM { get; private set; }

   //UEye
   public bool IsUEyeType { get; }

   public ICameraSettingsEntryUEyeConfigVM UEyeVM { get; }

   //Point Grey
   public bool IsPointGreyType { get; }

   public ICameraSettingsEntryPointGreyConfigVM PointGreyVM { get; private set; }

   /// <summary>
   /// The three warning flags are fixed at true, so each warning state is always present;
   /// ShowLimitedHostSpeedWarningText stays null unless set.
   /// </summary>
   public bool ShowFpsLimitedByExposureWarning => true;

   public bool ShowLimitedByHostSpeedWarning => true;

   public string ShowLimitedHostSpeedWarningText { get; set; }

   public bool ShowCropWithRoiAvailableWarning => true;

   public ICameraSettingsEntryCropVM CropVM { get; }

   public ICameraSettingsEntrySharpeningVM SharpeningVM { get; }

   /// <summary>
   /// ResetAllFiltersToDefaultsCommand stays null unless a caller assigns it.
   /// </summary>
   public ICommand ResetAllFiltersToDefaultsCommand { get; set; }

   public void Dispose()
   {
      // Only these two children are disposed. Both properties are get-only and are set in the
      // constructor to design instances with empty Dispose methods, so neither is null and the
      // calls have no effect.
      DebugCamVM.Dispose();
      HalconVM.Dispose();
   }
}
