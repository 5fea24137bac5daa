/*
 * Links a user to a recording in a given role and records which user made the link.
 */
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Dto
{
    public class UserRecordingRelationDto
    {
        public UserRecordingRelationDto() {}

        /// <summary>
        /// Fills the ids, names and role; the User and CreatedBy summaries are left null for the
        /// caller to attach.
        /// </summary>
        public UserRecordingRelationDto(int userId, int recordingId, string userFirstName, string userLastName, UserRecordingRelationRoleType roleType, int createdByUserId)
        {
            this.UserId = userId;
            this.RecordingId = recordingId;
            this.UserFirstName = userFirstName;
            this.UserLastName = userLastName;
            this.RoleType = roleType;
            this.CreatedByUserId = createdByUserId;
        }

        public int UserId { get; set; }

        public int RecordingId { get; set; }

        /// <summary>
        /// Plain name copies kept beside the User summary; this class does not keep the two in
        /// step.
        /// </summary>
        public string UserFirstName { get; set; }

        public string UserLastName { get; set; }

        public UserRecordingRelationRoleType RoleType { get; set; }

		public int CreatedByUserId { get; set; }

        public UserProfileSummaryDto User { get; set; }

        public UserProfileSummaryDto CreatedBy { get; set; }
    }
}
