/*
 * Owned type with optional X, Y and Z lengths, stored with the student or take that holds it.
 */
using Microsoft.EntityFrameworkCore;
using System.Text;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    [Owned]
    public class CenterOfMass
    {
        public Length? X { get; set; }

        public Length? Y { get; set; }

        public Length? Z { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Center of Mass:");
            // A null coordinate prints as an empty value, for example " - X: ".
            sb.AppendLine($" - X: {X}");
            sb.AppendLine($" - Y: {Y}");
            sb.AppendLine($" - Z: {Z}");
            return sb.ToString();
        }
    }
}
