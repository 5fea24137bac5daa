/*
 * Simulates a camera SDK client. The camera count is fixed at construction, and each query builds
 * a fresh list of generated camera descriptions. Disposal has nothing to release.
 */
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelraLin.Collect.Video.DebugCam;

public sealed class DebugCamClient : IDisposable
{
    public DebugCamClient(int numCameras) : base()
    {
        Cameras = new CamerasClient(numCameras);
    }

    public CamerasClient Cameras { get; }

    public void Dispose()
    {
    }

    public sealed class CamerasClient
    {
        private readonly int _numCameras;

        public CamerasClient(int numCameras)
        {
            _numCameras = numCameras;
        }

        /// <summary>
        /// For a count of 3 this yields Cam #1 to Cam #3 with serials debugcam1 to debugcam3; zero
        /// yields an empty list, and a negative count makes Enumerable.Range throw.
        /// </summary>
        public List<CameraDto> Get() => Enumerable.Range(1, _numCameras)
            .Select(i => new CameraDto(Name: $"Cam #{i}", SerialNumber: $"debugcam{i}"))
            .ToList();
    }
}
