using Microsoft.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that the struct this is used on is readonly. A <c>readonly struct</c> is a struct that
    /// has its entire state declared readonly, through the use <c>readonly</c> fields. This also means that
    /// the <c>this</c> instance within all its methods, is readonly.
    /// </summary>
    [EmbeddedAttribute]
    internal sealed class IsReadOnlyAttribute : Attribute
    {

    }
}
