/*
 * Attaches a flag key and description to an enum member; AsFlag reads both back by reflection.
 */
using System;

namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public class FlagAttribute : Attribute
    {
        public string Flag { get; set; }
        public string Description { get; set; }

        public FlagAttribute(string flag, string description)
        {
            Flag = flag;
            Description = description;
        }
    }
}
