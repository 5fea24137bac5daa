/*
 * Copies metadata from a V1 video record onto a take already created from it. When the take holds
 * a clip, the V1 file is probed with FFmpeg to fill the first clip's size and timing. Bookmarks
 * are also derived from the V1 sync frame. The rating and comment are set in every case.
 */
using System.Linq;
using System.Threading.Tasks;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Persistence.Export.V1;
using System;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Utils;
using MelraLin.DomainModel.Core;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Model.Persistence.Export
{

    public class V1VideoHelper
    {
        public static async Task PopulateTakePropertiesFromV1Video(Take take, V1Video video)
        {
            // Probing and bookmarks are skipped for a take with no clips; the rating and comment
            // below are still set.
            if (take.Data.Videos.Count > 0)
            {
                var ffmpegProbeService = new FFmpegProbeService();
                // The probe reads the V1 source file at video.Path, not the copy held by the take.
                var analyser = ffmpegProbeService.CreateProbeJob(new System.IO.FileInfo(video.Path));
                var videoClipInfo = await analyser.Start();

                var firstVideoStream = videoClipInfo.Streams.FirstOrDefault(x => x.Type == CodecType.Video);
                var bookmarks = CalculateBookmarksFromV1(video, videoClipInfo);

                take.SetBookmarks(bookmarks);

                var videoClip = take.Data.Videos.First();
                videoClip.Angle = video.CameraAngle.ToString();

                if (firstVideoStream != null)
                {
                    videoClip.SizeWidth = firstVideoStream.Width;
                    videoClip.SizeHeight = firstVideoStream.Height;
                    videoClip.Duration = firstVideoStream.Duration;
                    // Resolution is one second divided by frame rate; a zero frame rate from the
                    // probe would make this divide by zero.
                    videoClip.Resolution =
                        TimeSpan.FromTicks((long)(TimeSpan.TicksPerSecond / (double)firstVideoStream.FrameRate));
                    videoClip.FrameRate = (float)firstVideoStream.FrameRate;
                    // Frame count is truncated: 2.5 s at 29.97 fps gives 74.925, stored as 74.
                    videoClip.TotalFrames = (int)(firstVideoStream.Duration.TotalSeconds * (double)firstVideoStream.FrameRate);
                }
            }

            take.Rating = ConvertV1RatingToTelnoRenRating(video.Stars);
            // Tags, notes and category go one per line; a null part concatenates as empty text,
            // leaving a blank line.
            take.Comment = video.Tags + Environment.NewLine + video.Notes + Environment.NewLine + video.Category;
        }

        private static BookmarkList CalculateBookmarksFromV1(V1Video video, VideoInfo videoClipInfo)
        {
            if (video == null || videoClipInfo == null)
                return new BookmarkList();

            var firstVideoStream = videoClipInfo.Streams.FirstOrDefault(a => a.Type == CodecType.Video);
            if (firstVideoStream == null)
            {
                return new BookmarkList();
            }

            // Offsets before the sync point: 0.7 s to the start bookmark and 0.33 s to foot plant,
            // both scaled by mofr below.
            var syncFrameOffset = TimeSpan.FromSeconds(0.7);
            var footPlantFrameOffset = TimeSpan.FromSeconds(0.33);


            // SwingPos6 is a frame index at the V1 frame rate; zero yields an empty bookmark list.
            int syncFrame = video.SwingPos6;
            if (syncFrame == 0)
                return new BookmarkList();

            double totalMilliseconds = TimeSpan.FromSeconds(1).TotalSeconds / video.FrameRate;
            double mofr = video.FrameRate / (float)firstVideoStream.FrameRate;
            // Example: V1 rate 60, stream rate 30, SwingPos6 120 gives totalMilliseconds 1/60 s
            // and mofr 2, so sync is 1/60 × 120 × 2 = 4 s, foot plant 4 − 0.66 = 3.34 s and start
            // 4 − 1.4 = 2.6 s.
            var syncTime = TimeSpan.FromSeconds(totalMilliseconds * syncFrame * mofr);
            var footPlantTime = syncTime - TimeSpan.FromSeconds(footPlantFrameOffset.TotalSeconds * mofr);
            var startTime = syncTime - TimeSpan.FromSeconds(syncFrameOffset.TotalSeconds * mofr);
            startTime = TimeSpan.FromSeconds(startTime.TotalSeconds.Clamp(0, double.MaxValue));

            var bookmarks = BookmarksFactory.Create(ActivityEnum.Null, new TimeSpan?[] { startTime, footPlantTime, syncTime });

            return bookmarks;
        }

        private static RatingEnum ConvertV1RatingToTelnoRenRating(int stars)
        {
            // 1–2 stars map to Bad, 3–4 to Good and 5 to Great; 0, negatives and values above 5
            // give None.
            if (stars > 0 && stars <= 2)
                return RatingEnum.Bad;
            if (stars > 2 && stars <= 4)
                return RatingEnum.Good;
            if (stars == 5)
                return RatingEnum.Great;

            return RatingEnum.None;
        }
    }
}
