// Stand-in for ReactiveUI.Fody: the [ObservableAsProperty] marker attribute. With no weaver here
// the marked read-only property keeps its default value.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks a read-only property of a ReactiveObject as one whose value comes from an observable
    /// (ToPropertyEx).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }
}
