using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices {
    /// <summary>
    /// Indicates that the compiler support a particular language feature. Intended to be used by compilers.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => Version = version;
    }
}

namespace Microsoft.CodeAnalysis
{
    // Defining `EmbeddedAttribute` is required in order to support `RefSafetyRulesAttribute`.
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
