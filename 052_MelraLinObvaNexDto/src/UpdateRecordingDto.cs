/*
 * Editable fields of a recording: descriptive text, sport and category, place and time, tags,
 * linked users, the golf details of hand and club, its video clips and a trim window. The full
 * constructor copies each argument to the same-named property; the empty one leaves references
 * null, enums at their 0 value and both trim times at zero.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class UpdateRecordingDto
    {
        public UpdateRecordingDto() { }

        /// <summary>
        /// Arguments are stored as given, with no check, so null arrays or lists stay null; the
        /// parameter hand fills the Handedness property.
        /// </summary>
        public UpdateRecordingDto(
            string title,
            string comment,
            string thumbnailUrl,
            int? sportId,
            RecordingCategory category,
            DateTime recordedDateTime,
            string[] tags,
            UserRecordingRelationDto[] relationsToUsers,
            int? recordedAtFacilityId,
            RecordingType type,
            decimal? latitude,
            decimal? longitude,
            Handedness hand,
            ClubType clubType,
            List<VideoClipInfoDto> videoClips,
            TimeSpan trimStart,
            TimeSpan trimEnd)
        {
            this.Title = title;
            this.Comment = comment;
            this.ThumbnailUrl = thumbnailUrl;
            this.SportId = sportId;
            this.Category = category;
            this.RecordedDateTime = recordedDateTime;
            this.Tags = tags;
            this.RelationsToUsers = relationsToUsers;
            this.RecordedAtFacilityId = recordedAtFacilityId;
            this.Type = type;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Handedness = hand;
            this.ClubType = clubType;
            this.VideoClips = videoClips;
            this.TrimStart = trimStart;
            this.TrimEnd = trimEnd;
        }

        public string Title { get; set; }
        
        public string Comment { get; set; }

        public string ThumbnailUrl { get; set; }

        public int? RecordedAtFacilityId { get; set; }

        public int? SportId { get; set; }

        public RecordingType Type { get; set; }

        public RecordingCategory Category { get; set; }

        /// <summary>
        /// Latitude and Longitude are nullable decimals, so a recording may carry no position.
        /// </summary>
        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public DateTime RecordedDateTime { get; set; }

        public string[] Tags { get; set; }

        public UserRecordingRelationDto[] RelationsToUsers { get; set; }

        public List<VideoClipInfoDto> VideoClips { get; set; }

        public Handedness Handedness { get; set; }

        public ClubType ClubType { get; set; }

        /// <summary>
        /// Both trim values are plain TimeSpan offsets whose order this class leaves unchecked.
        /// </summary>
        public TimeSpan TrimStart { get; set; }
        
        public TimeSpan TrimEnd { get; set; }
    }
}
