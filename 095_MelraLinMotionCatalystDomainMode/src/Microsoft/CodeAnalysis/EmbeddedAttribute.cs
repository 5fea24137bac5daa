/*
 * Attribute with no members that can be applied to any target.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
