using System;

namespace ZalreTro
{
    /// <summary>
    /// Identifies a serializable class by GUID, as <see cref="ClassIdAttribute"/> does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
    internal sealed class SerializationGuidAttribute : ClassIdAttribute
    {
        public SerializationGuidAttribute(string guid)
            : base(guid)
        {
        }
    }
}
