/*
 * Result of a sign-up, with the user summary, a token and any error strings.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class SignUpResultDto
    {
        public UserProfileSummaryDto User { get; set; }

        public string Token { get; set; }


		public List<string> Errors { get; set; }
    }
}
