/*
 * Sign-in outcome: a user summary, a token and a list of error messages.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class SignInResultDto
    {
        public UserProfileSummaryDto User { get; set; }
        public string Token { get; set; }
        public List<string> Errors { get; set; }
    }
}
