/*
 * Outcome of sending one email, read from JSON in which the id and the reject reason arrive as
 * "_id" and "reject_reason".
 */
using Newtonsoft.Json;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class EmailResultDto
    {
        public EmailResultDto() { }

        public EmailResultDto(string email, string id, string rejectReason, EmailResultStatus status)
        {
            Email = email;
            Id = id;
            RejectReason = rejectReason;
            Status = status;
        }

        public string Email { get; set; }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("reject_reason")]
        public string RejectReason { get; set; }

        public EmailResultStatus Status { get; set; }

        /// <summary>
        /// CreateLicenseResultDto treats Sent, Queued and Scheduled as sent and the other two as
        /// failed.
        /// </summary>
        public enum EmailResultStatus
        {
            Sent,
            Queued,
            Rejected,
            Invalid,
            Scheduled
        }
    }
}
