using System;

namespace MelraLin.Utils.Attributes
{
    /// <summary>
    /// A readable text for a field, such as an enum value; EnumExtensions.GetDescription reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
