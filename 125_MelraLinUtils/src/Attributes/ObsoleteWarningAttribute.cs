using System;

namespace MelraLin.Utils.Attributes
{
    /// <summary>
    /// Marks code that is due to be replaced, with the message saying by what. Unlike
    /// <see cref="ObsoleteAttribute"/> it raises no compiler warning at the uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface |
                    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
                    AttributeTargets.Constructor | AttributeTargets.Enum | AttributeTargets.Event)]
    public sealed class ObsoleteWarningAttribute : Attribute
    {
        public ObsoleteWarningAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
