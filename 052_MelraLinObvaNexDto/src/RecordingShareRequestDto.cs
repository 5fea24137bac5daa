/*
 * One share request for a recording, with sender and recipient summaries, message, sent time, read
 * flag and status. The constructor sets everything except AttachedRecordingSummary, which stays
 * null until assigned.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class RecordingShareRequestDto
    {
        public RecordingShareRequestDto()
        {
        }

        /// <summary>
        /// The parameter order differs from the property order, with recipient before sender, so
        /// positional callers must follow this signature.
        /// </summary>
        public RecordingShareRequestDto(
            int id,
            int attachedRecordingId,
            bool markedAsReadByRecipient,
            string message,
            UserProfileSummaryDto recipient,
            UserProfileSummaryDto sender,
            DateTime sent,
            RecordingShareRequestStatus status)
        {
            Id = id;
            AttachedRecordingId = attachedRecordingId;
            MarkedAsReadByRecipient = markedAsReadByRecipient;
            Message = message;
            Recipient = recipient;
            Sender = sender;
            Sent = sent;
            Status = status;
        }

        public int Id { get; set; }

        public int AttachedRecordingId { get; set; }

        public bool MarkedAsReadByRecipient { get; set; }

        public string Message { get; set; }

        public RecordingShareRequestStatus Status { get; set; }

        /// <summary>
        /// Sent is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Sent { get; set; }

        public UserProfileSummaryDto Recipient { get; set; }

        public UserProfileSummaryDto Sender { get; set; }

        public RecordingSummaryDto AttachedRecordingSummary { get; set; }
    }
}
