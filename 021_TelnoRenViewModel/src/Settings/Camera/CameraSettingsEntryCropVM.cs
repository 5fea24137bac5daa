namespace TelnoRen.ViewModel.Settings.Camera;

using System;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Camera settings VM for  Video Source Crop Settings
/// </summary>
public sealed class CameraSettingsEntryCropVM : ReactiveObject, ICameraSettingsEntryCropVM
{
    private int _left;
    private int _right;
    private int _top;
    private int _bottom;

    /// <summary>VideoSource whose crop settings are being managed</summary>
    public MelraLin.Collect.Core.Video.VideoSource VideoSource { get; set; }

    /// <summary>
    /// Initializes a new instance of the CameraSettingsEntryCropVM class.
    /// </summary>
    /// <param name="videoSource"></param>
    public CameraSettingsEntryCropVM(MelraLin.Collect.Core.Video.VideoSource videoSource)
    {
        // The property setters below clamp to zero and push values back to the source, so a
        // negative stored crop is written back as 0.
        this.VideoSource = videoSource;
        this.Left = this.VideoSource.SettingsCommon.CropLeft;
        this.Right = this.VideoSource.SettingsCommon.CropRight;
        this.Top = this.VideoSource.SettingsCommon.CropTop;
        this.Bottom = this.VideoSource.SettingsCommon.CropBottom;
    }

    /// <summary>
    /// Determines if cropping is active (any crop value is greater than zero)
    /// </summary>
    public bool IsCroppingActive => _left > 0 || _right > 0 || _top > 0 || _bottom > 0;

    /// <summary>Value to be cropped from the Left</summary>
    public int Left
    {
        get => _left;
        set
        {
            // Negative crops are clamped to zero, so setting -5 stores 0.
            value = Math.Max(0, value);
            var currentValue = _left;
            this.RaiseAndSetIfChanged(ref _left, value);
            // The source is updated and IsCroppingActive re-raised only when the clamped value
            // really changed, which avoids rebuilding transforms for repeated or clamped-equal
            // input.
            if (!Equals(currentValue, _left))
            {
                this.VideoSource.SettingsCommon.CropLeft = value;
                this.VideoSource.UpdateProcessingTransforms();
                this.RaisePropertyChanged(nameof(IsCroppingActive));
            }
        }
    }

    /// <summary>Value to be cropped from the Right</summary>
    public int Right
    {
        get => _right;
        set
        {
            // Same clamp and change check as Left.
            value = Math.Max(0, value);
            var currentValue = _right;
            this.RaiseAndSetIfChanged(ref _right, value);
            if (!Equals(currentValue, _right))
            {
                this.VideoSource.SettingsCommon.CropRight = value;
                this.VideoSource.UpdateProcessingTransforms();
                this.RaisePropertyChanged(nameof(IsCroppingActive));
            }
        }
    }

    /// <summary>Value to be cropped from the Top</summary>
    public int Top
    {
        get => _top;
        set
        {
            // Same clamp and change check as Left.
            value = Math.Max(0, value);
            var currentValue = _top;
            this.RaiseAndSetIfChanged(ref _top, value);
            if (!Equals(currentValue, _top))
            {
                this.VideoSource.SettingsCommon.CropTop = value;
                this.VideoSource.UpdateProcessingTransforms();
                this.RaisePropertyChanged(nameof(IsCroppingActive));
            }
        }
    }

    /// <summary>Value to be cropped from the Bottom</summary>
    public int Bottom
    {
        get => _bottom;
        set
        {
            // Same clamp and change check as Left.
            value = Math.Max(0, value);
            var currentValue = _bottom;
            this.RaiseAndSetIfChanged(ref _bottom, value);
            if (!Equals(currentValue, _bottom))
            {
                this.VideoSource.SettingsCommon.CropBottom = value;
                this.VideoSource.UpdateProcessingTransforms();
                this.RaisePropertyChanged(nameof(IsCroppingActive));
            }
        }
    }
}
