using System;

namespace MelraLin.Utils.Attributes
{
    /// <summary>
    /// A readable text for a field, such as an enum value; EnumExtensions.GetDescription reads it, as it
    /// reads the System.ComponentModel attribute that most enums are tagged with.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public DescriptionAttribute(string description) : base(description)
        {
        }
    }
}
