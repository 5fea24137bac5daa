/*
 * Copies data from an imported V1 video onto a Take. PopulateTakePropertiesFromV1Video probes the
 * video file with FFmpeg and gets setup, impact and ball-trace bookmarks from
 * CalculateBookmarksFromV1, which works from the V1 SwingPos6 frame. It then writes size, duration
 * and frame timing onto the take's first clip. The star rating and text fields are mapped whether
 * or not the take has video.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using TelnoRen.Model.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Persistence.Export.V1;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TelnoRen.Model.Persistence.Export
{
    public class V1VideoHelper
    {
        public static async Task PopulateTakePropertiesFromV1Video(Take take, V1Video video)
        {
            if (take.Data.Video.Any())
            {
                var probe = new FFmpegProbeService(null);
                // Probes the file at video.Path. The first video-type stream supplies width,
                // height, duration and frame rate. When there is no such stream, the clip keeps
                // its values except Angle.
                var videoClipInfo = await probe.CreateProbeJob(new System.IO.FileInfo(video.Path)).Start();
                var videoFileAudioStream = videoClipInfo.Streams.FirstOrDefault(a => a.Type == CodecType.Video);
                // Extract anglesFromV1 video
                var anglesFromV1 = CalculateBookmarksFromV1(video, videoClipInfo);

                // Receives default when CalculateBookmarksFromV1 finds no video stream or
                // SwingPos6 is 0.
                take.SetBookmarks(anglesFromV1);

                // ASSUME there is only 1 videoclip
                VideoClip videoClip = take.Data.Video.First();
                videoClip.Angle = video.CameraAngle.ToString();
                if (videoFileAudioStream != null)
                {
                    videoClip.SizeWidth = videoFileAudioStream.Width;
                    videoClip.SizeHeight = videoFileAudioStream.Height;
                    videoClip.DurationTicks = ((TimeSpan)videoFileAudioStream.Duration).Ticks;
                    // Ticks per frame: 30 fps gives 10,000,000 / 30 = 333,333 ticks.
                    videoClip.ResolutionTicks = (long)(TimeSpan.TicksPerSecond / (double)videoFileAudioStream.FrameRate);
                    videoClip.FrameRate = (double)videoFileAudioStream.FrameRate;
                    // The frame count is duration times rate, truncated; 2.5 s at 30 fps gives 75.
                    videoClip.TotalFrames = (int)(((TimeSpan)videoFileAudioStream.Duration).TotalSeconds * (double)videoFileAudioStream.FrameRate);
                }
            }

            take.Rating = ConvertV1RatingToTelnoRenRating(video.Stars);
            // Tags, Notes and Category are joined with newlines even when some of them are empty.
            take.Comment = video.Tags + Environment.NewLine + video.Notes + Environment.NewLine + video.Category;
        }

        private static BookmarkList CalculateBookmarksFromV1(V1Video video, VideoInfo videoClipInfo)
        {
            if (video == null || videoClipInfo == null)
            {
                return default;
            }

            var videoStream = videoClipInfo.Streams.FirstOrDefault(x => x.Type == CodecType.Video);

            // Offsets of the setup and impact positions before the V1 ball trace position
            var prerollTime = TimeSpan.FromSeconds(0.7);
            var camFpsPreroll = TimeSpan.FromSeconds(0.33);

            if (videoStream == null)
            {
                return default;
            }

            if (video.SwingPos6 == 0)
            {
                return default;
            }

            TimeSpan frameTime = TimeSpan.FromSeconds(1);
            // Example: V1 FrameRate 240, stream 30 fps, SwingPos6 480. frameOffset is 1/240 s and
            // the ratio is 8, so the ball trace is at 480 × (1/240) × 8 = 16 s. Impact is at 16 −
            // 0.33 × 8 = 13.36 s and setup at 16 − 0.7 × 8 = 10.4 s.
            double frameOffset = frameTime.TotalSeconds / video.FrameRate;
            double destToSrcFrameRate = (double)video.FrameRate / (double)videoStream.FrameRate;
            TimeSpan balltraceBookmark = TimeSpan.FromSeconds((frameOffset * video.SwingPos6) * destToSrcFrameRate);
            var impactBookmark = balltraceBookmark - TimeSpan.FromSeconds(camFpsPreroll.TotalSeconds * destToSrcFrameRate);
            var setupBookmark = balltraceBookmark - TimeSpan.FromSeconds(prerollTime.TotalSeconds * destToSrcFrameRate);

            // Only the setup bookmark is clamped to zero; impact is passed on as computed.
            setupBookmark = TimeSpan.FromSeconds(setupBookmark.TotalSeconds.Clamp(0, double.MaxValue));

            return BookmarksFactory.Create(ActivityEnum.Swing, new TimeSpan?[]
            {
            setupBookmark,
            impactBookmark,
            balltraceBookmark
            });
        }

        /// <summary>
        /// Maps 1–2 stars to Good, 3–4 to Better and 5 to Best. Zero, negative values and values
        /// above 5 map to None.
        /// </summary>
        private static RatingEnum ConvertV1RatingToTelnoRenRating(int stars)
        {
            if (stars > 0 && stars <= 2)
            {
                return RatingEnum.Good; //1
            }
            if (stars > 2 && stars <= 4)
            {
                return RatingEnum.Better; //2
            }
            if (stars == 5)
            {
                return RatingEnum.Best; //3
            }

            return RatingEnum.None; //0
        }
    }
}
