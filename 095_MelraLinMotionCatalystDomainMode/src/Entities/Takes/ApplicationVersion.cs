/*
 * Owned type holding a take's Record and Export version strings, stored with the take rather than
 * in a table of its own.
 */
using Microsoft.EntityFrameworkCore;

using System.Text;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    [Owned]
    public class ApplicationVersion
    {
        public string Export { get; set; } = string.Empty;

        public string Record { get; set; } = string.Empty;

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Produces three newline-ended lines; empty defaults print as " - Record: " and " -
            // Export: ".
            sb.AppendLine("Application version:");
            sb.AppendLine($" - Record: {Record}");
            sb.AppendLine($" - Export: {Export}");
            return sb.ToString();
        }
    }
}
