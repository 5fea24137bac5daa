/*
 * Lets a debug settings page save the camera's most recent raw frame to a file. The constructor
 * subscribes to the device's frame distributor and keeps a handle to the newest frame in
 * _latestFrame, guarded by _frameLock. SaveRawFrameAsync, run through SaveRawFrameCommand, checks
 * raw mode and frame availability and asks the view for a folder through SelectFolderRequested. It
 * then takes its own handle to the cached frame and writes it on a worker thread. Dispose ends the
 * subscription and releases the cached handle.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using MotionCatalyst.Logging;
using MelraLin.Video.Core;
using MelraLin.Video.Common.Extensions;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryDebugVM
    : ReactiveObject
    , ICameraSettingsEntryDebugVM
    , IDisposable
{
    /// <summary>
    /// Raised synchronously from SaveRawFrameAsync. A handler must fill SelectedPath before
    /// returning, because the path is read right after the invoke and a null or empty path is
    /// treated as a cancel.
    /// </summary>
    public event EventHandler<SelectFolderEventArgs>? SelectFolderRequested;

    private readonly VideoDeviceConfigVM _configVM;
    private ICommand? _saveRawFrameCommand;
    /// <summary>
    /// The default value means no frame. It is replaced on each incoming frame, with the previous
    /// handle disposed first, all under _frameLock.
    /// </summary>
    private Ref<IVideoFrame> _latestFrame;
    private readonly object _frameLock = new();
    private readonly IDisposable? _frameSubscription;

    public CameraSettingsEntryDebugVM(VideoDeviceConfigVM configVM)
    {
        _configVM = configVM ?? throw new ArgumentNullException(nameof(configVM));
        
        // Subscribe to video frames to cache the latest one
        if (_configVM.VideoFrameDistributor is not null)
        {
            // The subscription is made only when a distributor exists. Otherwise
            // _frameSubscription stays null and a save never gets past the no-frame check.
            _frameSubscription = _configVM.VideoFrameDistributor.CurrentFrame
                .Subscribe(frameRef =>
                {
                    lock (_frameLock)
                    {
                        // Dispose old frame reference
                        if (_latestFrame.HasValue)
                        {
                            _latestFrame.Dispose();
                        }
                        
                        // Share new frame reference
                        _latestFrame = frameRef.HasValue ? frameRef.Share() : default;
                    }
                });
        }
    }

    /// <summary>
    /// Created on first access and reused. Exceptions never reach the command because
    /// SaveRawFrameAsync catches and logs them.
    /// </summary>
    public ICommand SaveRawFrameCommand => _saveRawFrameCommand ??= ReactiveCommand.CreateFromTask(SaveRawFrameAsync);

    private async Task SaveRawFrameAsync()
    {
        Ref<IVideoFrame> heldFrame = default;
        try
        {
            // Check if camera is in raw mode
            if (!_configVM.IsRawMode)
            {
                Log.VM.Warn("Cannot save raw frame: camera is not in raw mode");
                return;
            }
            
            // Check if we have a frame
            if (!_latestFrame.HasValue)
            {
                Log.VM.Warn("Cannot save raw frame: no frame available");
                return;
            }
            
            // Request folder selection from view
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Debug.FolderPicker.RawFrameTitle"),
                Description = Loc.Service.GetString("Debug.FolderPicker.RawFrameDescription")
            };
            
            SelectFolderRequested?.Invoke(this, args);
            
            // Check if user selected a folder
            if (string.IsNullOrEmpty(args.SelectedPath))
            {
                Log.VM.Debug("Folder selection cancelled");
                return;
            }

            // Get the frame and extract information
            lock (_frameLock)
            {
                // A second handle is taken under the lock so the write uses its own handle rather
                // than the cached one, which the subscription disposes when the next frame
                // arrives. heldFrame is disposed only in finally, after the awaited write has
                // completed.
                heldFrame = _latestFrame.HasValue ? _latestFrame.Share() : default;
            }
            // The earlier check ran without the lock and before the folder dialog, so the cache is
            // checked again on the handle actually taken.
            if (!heldFrame.HasValue)
            {
                Log.VM.Warn("Cannot save raw frame: no frame available");
                return;
            }
            var frame = heldFrame.Value;
            var mediaType = frame.MediaType;
            var width = mediaType.Size.Width;
            var height = mediaType.Size.Height;
            var pixelFormat = mediaType.ImageFormat.PixelFormat.ToString();
            
            // Get sanitized camera name
            var cameraName = SanitizeFilename(_configVM.VideoSource.Name);
            
            // Get timestamp
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            
            // Build filename: <camera_name>_<width>x<height>_<pixel_format>_<timestamp>_raw.bin
            var filename = $"{cameraName}_{width}x{height}_{pixelFormat}_{timestamp}_raw.bin";
            // For a camera named Cam/1 at 1920 by 1080, the name starts with Cam_1_1920x1080_,
            // followed by the pixel format, the local timestamp and _raw.bin.
            var filePath = Path.Combine(args.SelectedPath, filename);
            
            // Write the raw frame without padding asynchronously
            await Task.Run(() => frame.WriteRawFrameWithoutPadding(filePath));
            
            Log.VM.Info($"Successfully saved raw frame to: {filePath}");
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to save raw frame");
        }
        finally
        {
            if (heldFrame.HasValue)
            {
                heldFrame.Dispose();
            }
        }
    }
    
    /// <summary>
    /// Replaces each character the platform rejects in file names with an underscore, for example
    /// Cam/1 becomes Cam_1. An empty name stays empty.
    /// </summary>
    private static string SanitizeFilename(string filename)
    {
        // Remove invalid filename characters
        var invalidChars = Path.GetInvalidFileNameChars();
        foreach (var c in invalidChars)
        {
            filename = filename.Replace(c, '_');
        }
        
        return filename;
    }
    
    public void Dispose()
    {
        // The subscription is ended first so no later frame can replace _latestFrame after it has
        // been disposed.
        _frameSubscription?.Dispose();
        if (_latestFrame.HasValue)
        {
            _latestFrame.Dispose();
        }
    }
}
