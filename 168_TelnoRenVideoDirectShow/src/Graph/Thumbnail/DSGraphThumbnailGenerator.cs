/*
 * Produces a still image from a video file by reusing the playback graph with a private endpoint
 * that keeps only the latest frame. Graph creation queues the registration of that endpoint on the
 * COM owner. GetThumbnailAtPosition opens the file, turns a fraction of the duration into a seek
 * position, runs the graph to that point and converts the last frame received into a Bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

using DirectShowLib;

using TelnoRen.Video.DirectShow.Graph.Playback;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Threads.CustomDispatcher;

namespace TelnoRen.Video.DirectShow.Graph.Thumbnail
{

    public class DSGraphThumbnailGenerator : DSGraphPlaybackFile, IThumbnailGenerator
    {
        private VideoThumbNailCollector _thumbnailCollector;

        public DSGraphThumbnailGenerator(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, int id, Utilities.Time.IPrecisionClock clock)
            : base(comOwner, windowMessageHandler, id, clock)
        {
        }

        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();
            _thumbnailCollector = new VideoThumbNailCollector();
            // BeginInvoke does not wait, so the collector is registered on the COM owner after
            // creation returns, with default image transforms.
            ComOwner.BeginInvoke(new Action<IVideoEndpoint>(videoEndpoint => AddVideoWindow(videoEndpoint, ImageProcessingTransforms.Default)), new object[] { _thumbnailCollector });
        }

        /// <summary>
        /// Positions are in 100 ns units. Example: end = 125,000,000 (12.5 s) rounds half-to-even
        /// to 12 s, and percentPos 0.5 gives 6 s, so the target is 60,000,000.
        /// </summary>
        public Bitmap GetThumbnailAtPosition(string deinterlaceTestRawcapDVPalAvi, double percentPos)
        {
            Open(new VideoSourceDirectShow(new FileInfo(deinterlaceTestRawcapDVPalAvi)));
            long end;
            _mediaSeeking.GetDuration(out end);
            var totalSeconds = (long)Math.Round((end / 1e7));
            var seekSeconds = (long)(totalSeconds * percentPos);
            var nextstart = new DsLong(seekSeconds * (long)(10e6));

            var stop = nextstart;
            // For mov or mp4, the start moves back one second, clamped at 0, while stop keeps the
            // target: 60,000,000 becomes a 50,000,000 to 60,000,000 span. Each wait is capped at
            // 1000 ms.
            if (_sourceVideoFile.Extension.ToLower().Contains("mov") || _sourceVideoFile.Extension.ToLower().Contains("mp4"))
            {
                nextstart = nextstart - (long)(1e7);
                if ((long)nextstart < 0)
                {
                    nextstart = new DsLong(0);
                }
                //Seek only frames, else strange results, use run - stop after one sec
                _mediaSeeking.SetPositions(nextstart, AMSeekingSeekingFlags.AbsolutePositioning, stop, AMSeekingSeekingFlags.AbsolutePositioning);
                EventCode code;
                CMediaEventEx.WaitForCompletion(1000, out code);
                //seek to desired frame
                CMediaControl.Run();
                CMediaEventEx.WaitForCompletion(1000, out code);
            }
            else
            {
                // Start and stop are equal here, and the wait for completion is capped at 300000
                // ms.
                _mediaSeeking.SetPositions(nextstart, AMSeekingSeekingFlags.AbsolutePositioning, stop, AMSeekingSeekingFlags.AbsolutePositioning);

                CMediaControl.Run();
                EventCode code;
                CMediaEventEx.WaitForCompletion(300000, out code);
            }
            return _thumbnailCollector.GetBitmapOfLastFrame();
        }


        /// <summary>
        /// Reports itself as an EVR renderer with rendering always enabled and ignores the setter;
        /// each arriving frame replaces the stored one.
        /// </summary>
        private class VideoThumbNailCollector : IVideoEndpointDS
        {
            private readonly VideoThumbnailElement _element;
            private IVideoFrame _lastFrame;

            public VideoThumbNailCollector()
            {
                _element = new VideoThumbnailElement(this);
            }

            private void FrameReceived(IVideoFrame videoFrame)
            {
                _lastFrame = videoFrame;
            }

            public bool RenderingEnabled
            {
                get { return true; }
                set { ; }
            }

            public VideoRendererTypeEnum VideoRendererType
            {
                get { return VideoRendererTypeEnum.EVR; }
            }

            public IVideoElement VideoElement
            {
                get { return _element; }
            }

            /// <summary>
            /// Requires that a frame has already arrived. The buffer is copied into a managed array
            /// and then into the locked bitmap, and Rotate180FlipX amounts to a vertical flip.
            /// </summary>
            public Bitmap GetBitmapOfLastFrame()
            {
                var buffer = new byte[_lastFrame.BufferSize];
                Marshal.Copy(_lastFrame.BufferPtr, buffer, 0, (int)_lastFrame.BufferSize);

                var bmp = new Bitmap(_lastFrame.MediaType.Width,
                    _lastFrame.MediaType.Height, _lastFrame.MediaType.PixelFormat.GetBitmapPixelFormat());
                var bmpData = bmp.LockBits(
                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                    ImageLockMode.WriteOnly, bmp.PixelFormat);

                Marshal.Copy(buffer, 0, bmpData.Scan0, (int)_lastFrame.BufferSize);
                bmp.UnlockBits(bmpData);
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                return bmp;
            }

            /// <summary>
            /// Forwards each frame to the owning collector; the rotation and source-transform
            /// properties throw NotSupportedException.
            /// </summary>
            private class VideoThumbnailElement : IVideoElementRawBitmapPtr
            {
                private readonly VideoThumbNailCollector _videoThumbNailCollector;

                public VideoThumbnailElement(VideoThumbNailCollector videoThumbNailCollector)
                {
                    _videoThumbNailCollector = videoThumbNailCollector;
                }

                public void Dispose()
                {
                }

                #region IVideoElementRawBitmapPtr Interface Members
                public double ImageRotationAngle
                {
                    get { throw new NotSupportedException(); }
                    set { throw new NotSupportedException(); }
                }
                public bool Flip { get; private set; }
                public bool Mirror { get; private set; }
                public ImageProcessingTransforms SourceImageTransforms {
                    get { throw new NotSupportedException(); }
                    set { throw new NotSupportedException(); }
                }

                public void ClearFrame()
                {
                }

                public void FrameReceived(IVideoFrame videoFrame)
                {
                    _videoThumbNailCollector.FrameReceived(videoFrame);
                }

                public VideoPixelFormat InternalPixelFormat { get; private set; }
                #endregion
            }
        }

    }
}
