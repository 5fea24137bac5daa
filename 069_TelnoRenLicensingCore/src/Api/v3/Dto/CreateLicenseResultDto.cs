/*
 * Result of creating a licence: the new licence and the outcome for each email address, with
 * SentToEmails holding the addresses counted as sent or pending.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class CreateLicenseResultDto
    {
        public CreateLicenseResultDto()
        {
            // Starts with an empty LicenseDto, so License is not null even when the JSON lacks it;
            // both lists stay null.
            License = new LicenseDto();
        }

        public CreateLicenseResultDto(LicenseDto license, IList<EmailResultDto> emailResults)
        {
            License = license;
            // Keeps the addresses with status Queued, Scheduled or Sent, in input order, and drops
            // Rejected and Invalid. A null emailResults throws.
            SentToEmails = emailResults.Where(x => x.Status == EmailResultDto.EmailResultStatus.Queued || x.Status == EmailResultDto.EmailResultStatus.Scheduled || x.Status == EmailResultDto.EmailResultStatus.Sent)
                .Select(x => x.Email)
                .ToList();
            EmailResults = emailResults;
        }

        public LicenseDto License { get; set; }

        public IList<string> SentToEmails { get; set; }

        public IList<EmailResultDto> EmailResults { get; set; }
    }
}
