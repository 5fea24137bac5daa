using DirectShowLib;
using MelraLin.Video.DirectShow.Misc;
using MotionCatalyst.Logging;

namespace MelraLin.Video.DirectShow;

/// <summary>
/// An open DirectShow device: owns the device's source filter, bound from its moniker, and the formats
/// its capture pin offers. Each start builds its capture graph around this filter.
/// </summary>
public sealed class DirectShowOpenScope : IDisposable
{
    private IBaseFilter _sourceFilter;

    /// <summary>
    /// Takes over the source filter: it is released when the scope is disposed, also when reading
    /// the formats throws here.
    /// </summary>
    public DirectShowOpenScope(VideoSourceDirectShow videoSource, IBaseFilter sourceFilter)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _sourceFilter = sourceFilter ?? throw new ArgumentNullException(nameof(sourceFilter));
        VideoSource = videoSource;

        try
        {
            // Formats are read once per device and session.
            if (!DirectShowDeviceCache.TryGet(videoSource, out var mediaTypes, out var caps))
            {
                DSUtilities.GetMediaTypesByPinCategory(PinCategory.Capture, sourceFilter, out mediaTypes, out caps);
                DirectShowDeviceCache.Add(videoSource, mediaTypes, caps);
            }

            MediaTypes = mediaTypes;
        }
        catch
        {
            Dispose();
            throw;
        }

        Log.Video.Info($"Opened DirectShow device \"{videoSource.Name}\" with {MediaTypes.Count} capture formats");
    }

    public VideoSourceDirectShow VideoSource { get; }

    /// <summary>
    /// Null once the scope is disposed.
    /// </summary>
    public IBaseFilter SourceFilter => _sourceFilter;

    /// <summary>
    /// The capture pin's formats by capability index; shared with the device cache, so not to be
    /// changed or disposed.
    /// </summary>
    public IDictionary<int, MediaTypeDS> MediaTypes { get; }

    public void Dispose()
    {
        ComUtils.ReleaseComObject(ref _sourceFilter);
    }
}
