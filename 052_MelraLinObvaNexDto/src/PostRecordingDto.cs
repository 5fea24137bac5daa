/*
 * Request body for creating a recording, with its metadata, video clip list, tags, trajectories,
 * bookmarks and launch monitor data. The empty constructor prepares empty VideoClips and Tags
 * lists for callers that fill properties one by one. The full constructor copies the given
 * sequences into new lists and sets only a subset of the members.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.ObvaNex.Dto
{
    public class PostRecordingDto
    {
        /// <summary>
        /// A public field, not a property; Json.NET still serializes it as a member.
        /// </summary>
        public DateTime RecordedDateTime;
        public string Title { get; set; }
        public string Comment { get; set; }

        public int SportId { get; set; }

        public List<string> Tags { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public int? RecordedAtFacilityId { get; set; }

        public RecordingCategory RecordingCategory { get; set; }

        public TimeSpan? TrimStart { get; set; }
        public TimeSpan? TrimEnd { get; set; }

        public RecordingVisibility RecordingVisibility { get; set; }

        public Handedness Hand { get; set; }

        public ClubType ClubType { get; set; }

        public PostRecordingDto()
        {
            // Starting both lists empty lets callers add clips and tags without a null check.
            VideoClips = new List<VideoClipInfoDto>();
            Tags = new List<string>();
        }

        /// <summary>
        /// Leaves RecordedAtFacilityId, RecordingVisibility, RecordingSource, the student fields,
        /// trajectories, bookmarks, launch monitor data and Sports at their defaults.
        /// </summary>
        public PostRecordingDto(
            int localId, 
            string title, string comment, 
            DateTime recordedDateTime, 
            IEnumerable<string> tags, 
            int sportId, decimal? latitude, 
            decimal? longitude, 
            IEnumerable<VideoClipInfoDto> videoClips, 
            Handedness hand,
            ClubType clubType,
            RecordingCategory recordingCategory,
            TimeSpan? trimStart,
            TimeSpan? trimEnd)
        {
            LocalId = localId;
            Title = title;
            Comment = comment;
            RecordedDateTime = recordedDateTime;
            // ToList makes a new list, so later changes to the caller's sequence do not affect it.
            // A null videoClips or tags throws ArgumentNullException here.
            VideoClips = videoClips.ToList();

            Tags = tags.ToList();
            SportId = sportId;
            Latitude = latitude;
            Longitude = longitude;
            Hand = hand;
            ClubType = clubType;

            RecordingCategory = recordingCategory;
            TrimStart = trimStart;
            TrimEnd = trimEnd;
        }

        //Identifier within the client differentiating the recording
        public int LocalId { get; set; }

        public List<VideoClipInfoDto> VideoClips { get; set; }

        public RecordingSource RecordingSource { get; set; }

        public string StudentFirstName { get; set; }

        public string StudentLastName { get; set; }

        public string StudentEmail { get; set; }

        public int? StudentOnlineProfileUserId { get; set; }

        public int? MotionPlateVersion { get; set; }

        public IEnumerable<BallTrajectoryPointDto> BallTrajectoryData { get; set; }

        public IEnumerable<ClubTrajectoryPointDto> ClubTrajectoryData { get; set; }

        [Obsolete("Use Bookmarks2 instead.")]
        public IEnumerable<SwingPhaseDto> Bookmarks { get; set; }
        
        /// <summary>
        /// Bookmarks2 is an IList here, while RecordingDto exposes it as a List; it is null unless
        /// assigned.
        /// </summary>
        public IList<BookmarkDto> Bookmarks2 { get; set; }

        public LaunchMonitorDataDto LaunchMonitorDataDto { get; set; }

        /// <summary>
        /// The take's own sport, while SportId stays the sport the recording is posted under.
        /// Null when the sender does not set it.
        /// </summary>
        public SportEnum? Sports { get; set; }
    }
}
