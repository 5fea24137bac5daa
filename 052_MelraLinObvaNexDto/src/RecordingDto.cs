/*
 * Full view of a stored recording, with its metadata, user relations, clips, thumbnails,
 * permissions, bookmarks and launch monitor data. The long constructor sets only the core
 * metadata. Media, permissions, source, bookmarks, launch monitor data and plate version must be
 * assigned afterwards, or they stay null or default.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class RecordingDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
        public string ThumbnailUrl { get; set; }
        public int? RecordedAtFacilityId { get; set; }
        /// <summary>
        /// SportId is nullable here, unlike the int SportId of PostRecordingDto.
        /// </summary>
        public int? SportId { get; set; }
        public string SportName { get; set; }
        public RecordingType Type { get; set; }
        public RecordingCategory Category { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// RecordedDateTime is a property here but a public field in PostRecordingDto.
        /// </summary>
        public DateTime RecordedDateTime { get; set; }
        public DateTime LastModifiedDateTime { get; set; }
        /// <summary>
        /// Tags is an array here, while PostRecordingDto uses a List of strings.
        /// </summary>
        public string[] Tags { get; set; }

        public UserRecordingRelationDto[] RelationsToUsers { get; set; }
        public System.Collections.Generic.List<VideoClipInfoDto> VideoClips { get; set; }

        /// <summary>
        /// Hand and ClubType are plain strings here, though PostRecordingDto carries them as
        /// Handedness and ClubType enums.
        /// </summary>
        public string Hand { get; set; }

        public string ClubType { get; set; }

        public PermissionsDto Permissions { get; set; }

        /// <summary>
        /// TrimStart and TrimEnd are nullable, so an untrimmed recording can carry null for either.
        /// </summary>
        public TimeSpan? TrimStart { get; set; }
        public TimeSpan? TrimEnd { get; set; }

        public System.Collections.Generic.List<ThumbnailDto> Thumbnails { get; set; }

        public RecordingSource Source { get; set; }

        [Obsolete("Use Bookmarks2 instead.")]
        public System.Collections.Generic.List<SwingPhaseDto> Bookmarks { get; set; }

        public System.Collections.Generic.List<BookmarkDto> Bookmarks2 { get; set; }

        public LaunchMonitorDataDto LaunchMonitorData { get; set; }

        public int? SensorPlateVersion { get; set; }

        public RecordingDto()
        {
        }

        /// <summary>
        /// Array arguments are stored by reference, so a caller that later changes tags or
        /// relationsToUsers changes this object too.
        /// </summary>
        public RecordingDto(
            int id,
            string title,
            string comment,
            string thumbnailUrl,
            int? sportId,
            string sportName,
            RecordingCategory category,
            DateTime recordedDateTime,
            DateTime lastModifiedDateTime,
            string[] tags,
            UserRecordingRelationDto[] relationsToUsers,
            int? recordedAtFacilityId,
            RecordingType type,
            decimal? latitude,
            decimal? longitude,
            string hand,
            string clubType,
            TimeSpan? trimStart,
            TimeSpan? trimEnd)
        {
            // The order of assignment has no effect, because each parameter goes to its own
            // property.
            ClubType = clubType;
            TrimStart = trimStart;
            TrimEnd = trimEnd;
            Hand = hand;
            Id = id;
            Title = title;
            Comment = comment;
            ThumbnailUrl = thumbnailUrl;
            SportId = sportId;
            SportName = sportName;
            Category = category;
            RecordedDateTime = recordedDateTime;
            LastModifiedDateTime = lastModifiedDateTime;
            Tags = tags;
            RelationsToUsers = relationsToUsers;
            RecordedAtFacilityId = recordedAtFacilityId;
            Type = type;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
