// Stand-in for ReactiveUI.Fody: the [Reactive] marker attribute. With no weaver here the marked
// auto-property stays a plain property (no PropertyChanged is raised for it).
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks a read-write property of a ReactiveObject as one that should raise property change
    /// notifications when set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
