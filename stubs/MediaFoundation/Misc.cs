// Stand-in for MediaFoundation.NET (COM interop for Media Foundation): the attribute its definitions carry to name
// the native type they mirror. It has no effect at run time.
using System;

namespace MediaFoundation.Misc
{
    /// <summary>Names the native type, define or enum a managed definition mirrors.</summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class UnmanagedNameAttribute : Attribute
    {
        public UnmanagedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
