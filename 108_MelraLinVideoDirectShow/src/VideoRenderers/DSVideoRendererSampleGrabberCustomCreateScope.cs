/*
 * Creates the custom sample grabber filter and holds the media-type tables that a direct
 * connection is checked against. The static constructor fills two tiers of pixel formats, turns
 * each tier into AMMediaType entries through CreateAcceptedMediaTypes, and then joins them with
 * first-tier entries ahead of second-tier ones. The instance constructor creates the grabber
 * filter and, for file sources only, a MediaInfoHelper on the source identifier. Dispose and the
 * finalizer share one release path, guarded so it runs once, that frees the grabber COM object and
 * disposes the helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DirectShowLib;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Filters;
using MelraLin.Video.DirectShow.Graph.SourceFilter;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Video.MediaInfo;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using ScDsFilters = MelraLin.Video.DirectShow.Filters.ScDsFilters;

namespace MelraLin.Video.DirectShow.VideoRenderers;

public sealed class DSVideoRendererSampleGrabberCustomCreateScope
{
    /// <summary>
    /// Direct connection tries the whole first tier before the second, so any format listed here is
    /// preferred over every second-tier format.
    /// </summary>
    public static List<DSImagePixelFormatEnum> AcceptedImagePixelFormatsFirstTier;
    public static List<DSImagePixelFormatEnum> AcceptedImagePixelFormatsSecondTier;

    private bool _isDisposed;
    /// <summary>
    /// Released by ref on dispose; CSampleGrabber hands this same reference to the render scope,
    /// which adds it to the graph.
    /// </summary>
    private IBaseFilter _cSampleGrabber;

    static DSVideoRendererSampleGrabberCustomCreateScope()
    {
        AcceptedImagePixelFormatsFirstTier =
        [
            // We need one of these for performance but only uses 2 bytes/pixel
            DSImagePixelFormatEnum.MJPEG,

            // We need one of these for performance (#1 Bayer advertised by Logitech webcam)
            DSImagePixelFormatEnum.BA81,
            DSImagePixelFormatEnum.GBRG,
            DSImagePixelFormatEnum.GRBG,
            DSImagePixelFormatEnum.RGGB,
            DSImagePixelFormatEnum.BGGR,

            // Grey/greyscale - for industrial cameras
            DSImagePixelFormatEnum.Y800,
            DSImagePixelFormatEnum.Y8,
            DSImagePixelFormatEnum.GREY,
        ];

        AcceptedImagePixelFormatsSecondTier =
        [
            // We need at least one of these for performance
            // these all can be memcpy'd into our format
            DSImagePixelFormatEnum.YV12,
            DSImagePixelFormatEnum.IYUV,
            DSImagePixelFormatEnum.I420,
            DSImagePixelFormatEnum.YUY2,
            DSImagePixelFormatEnum.P422,
            DSImagePixelFormatEnum.UYVY,
            DSImagePixelFormatEnum.NV12,
            DSImagePixelFormatEnum.NV21,

            // These will be memcpy'd into our format
            DSImagePixelFormatEnum.RGB32,
            DSImagePixelFormatEnum.ARGB32,
            DSImagePixelFormatEnum.RGB24,
        ];

        // The media-type arrays are built only after both lists are filled, because
        // CreateAcceptedMediaTypes reads the list it is given; AcceptedMediaTypesAll keeps all
        // first-tier entries before the second-tier ones.
        AcceptedMediaTypesFirstTier = CreateAcceptedMediaTypes(AcceptedImagePixelFormatsFirstTier);
        AcceptedMediaTypesSecondTier = CreateAcceptedMediaTypes(AcceptedImagePixelFormatsSecondTier);
        AcceptedMediaTypesAll = AcceptedMediaTypesFirstTier
            .Concat(AcceptedMediaTypesSecondTier)
            .ToArray();
    }

    public DSVideoRendererSampleGrabberCustomCreateScope(
        DSGraphSourceFilterCreateScope graphScope,
        VideoSourceIdentifier videoSourceIdentifier)
    {
        Graph = graphScope;

        // The filter is created here but not yet in any graph; the render scope later calls
        // AddFilter and SetCallback on it.
        _cSampleGrabber = InstalledFilters.CreateDirectshowFilter(ScDsFilters.SC_SampleGrabber2);

        // Only file sources get a MediaInfoHelper, whose first video stream's rotation the render
        // scope applies to frames; for other source types the field stays null.
        MediaInfoHelper = videoSourceIdentifier.Type == VideoSourceTypeEnum.File
            ? new MediaInfoHelper(new(videoSourceIdentifier.Identifier))
            : null;
    }

    internal readonly MediaInfoHelper MediaInfoHelper;

    public DSGraphSourceFilterCreateScope Graph { get; }

    public IBaseFilter CSampleGrabber => _cSampleGrabber;

    public static AMMediaType[] AcceptedMediaTypesAll { get; }

    public static AMMediaType[] AcceptedMediaTypesFirstTier { get; }

    public static AMMediaType[] AcceptedMediaTypesSecondTier { get; }

    /// <summary>
    /// With a null list the result is two generic video entries with no subtype, VideoInfo2 first
    /// and then VideoInfo. Otherwise each pixel format is expanded to all of its GUIDs, and every
    /// GUID appears twice: the first half of the array uses VideoInfo2 and the second half
    /// VideoInfo, in the same order. For example, three GUIDs give six entries, and index 4 holds
    /// GUID 1 with VideoInfo.
    /// </summary>
    private static AMMediaType[] CreateAcceptedMediaTypes(List<DSImagePixelFormatEnum> acceptedImagePixelFormats)
    {
        AMMediaType[] acceptedMediaTypes;

        if (acceptedImagePixelFormats is null)
        {
            acceptedMediaTypes =
            [
                new()
                {
                    majorType = MediaType.Video,
                    formatType = FormatType.VideoInfo2,
                },
                new()
                {
                    majorType = MediaType.Video,
                    formatType = FormatType.VideoInfo,
                },
            ];
        }
        else
        {
            // SelectMany is used because one pixel format can map to several subtype GUIDs, all of
            // which are accepted.
            var dsGuids = acceptedImagePixelFormats
                .SelectMany(acceptedFormat => DSImagePixelFormat.GetDSGuids(acceptedFormat))
                .ToList();

            acceptedMediaTypes = new AMMediaType[dsGuids.Count * 2];

            for (var i = 0; i < dsGuids.Count * 2; i++)
            {
                if (i >= 0 && i < dsGuids.Count)
                    acceptedMediaTypes[i] = new()
                    {
                        majorType = MediaType.Video,
                        subType = dsGuids[i],
                        formatType = FormatType.VideoInfo2,
                    };
                else if (i >= dsGuids.Count && i < dsGuids.Count * 2)
                    acceptedMediaTypes[i] = new()
                    {
                        majorType = MediaType.Video,
                        subType = dsGuids[i - dsGuids.Count],
                        formatType = FormatType.VideoInfo,
                    };
            }
        }

        return acceptedMediaTypes;
    }

    /// <summary>
    /// The finalizer runs the same release path, so the grabber COM object is released even if
    /// Dispose is never called.
    /// </summary>
    ~DSVideoRendererSampleGrabberCustomCreateScope()
    {
        Dispose(false);
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
        try
        {
            // A second call returns here, so the COM object and the helper are released only once.
            if (_isDisposed)
                return;

            // A remaining reference count above zero only produces a debug log; disposal carries
            // on to the helper.
            var refs = ComUtils.ReleaseComObject(ref _cSampleGrabber);
            if (refs > 0)
                Log.Video.Debug($"SampleGrabber refs > 0");

            // The helper is null for non-file sources, hence the conditional call.
            MediaInfoHelper?.Dispose();
        }
        finally
        {
            // Set in finally so that a release that throws still marks the scope disposed and is
            // not retried.
            _isDisposed = true;
        }
    }

    private void ObjectInvariant()
    {
    }
}
