/*
 * Reports, for one of two video viewports, the camera-angle order of the other viewport's
 * reordered playback windows, so asking for A reads B's list and asking for B reads A's. The
 * constructor receives both window-order objects by key, and this class only reads from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.AttributeFilters;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using Autofac;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class VideoViewPortsWindowOrderVM : IVideoViewPortsWindowOrderVM
    {
        private readonly IVideoViewWindowOrderVM _viewPortA;
        private readonly IVideoViewWindowOrderVM _viewPortB;

        [UsedImplicitly]
        public VideoViewPortsWindowOrderVM(
            [KeyFilter(ViewPort.A)] IVideoViewWindowOrderVM        viewPortA,
            [KeyFilter(ViewPort.B)] IVideoViewWindowOrderVM viewPortB)
        {

            _viewPortA = viewPortA;
            _viewPortB = viewPortB;
        }

        /// <summary>
        /// The result is a lazy sequence, so a reordering made before it is enumerated still shows
        /// up. It is null when the other viewport's list is null or empty, and any other viewport
        /// value throws.
        /// </summary>
        public IEnumerable<CameraAngleEnum> GetPlaybackVideoAnglesOrder(ViewPort viewPort)
        {
            switch (viewPort)
            {
                case ViewPort.A:
                    // Null windows are skipped, and each remaining window's camera angle is cast
                    // to CameraAngleEnum.
                    if (_viewPortB.ReorderedPlaybackWindowVMs  != null && _viewPortB.ReorderedPlaybackWindowVMs.Count > 0)
                    {
                        return       _viewPortB.ReorderedPlaybackWindowVMs.Where(a => a != null).Select(a => (CameraAngleEnum)a.VideoSource.CameraAngle);
                    }

                    break;
                case ViewPort.B:
                    if (_viewPortA.ReorderedPlaybackWindowVMs != null && _viewPortA.ReorderedPlaybackWindowVMs.Count > 0)
                    {
                        return _viewPortA.ReorderedPlaybackWindowVMs.Where(a => a != null).Select(a => (CameraAngleEnum)a.VideoSource.CameraAngle);
                    }


                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null);
            }

            // Reached only after a break, meaning the other viewport had no reordered windows.
            return null;
        }
    }
}
