using System;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.ContextMenu;

/// <summary>
/// Menu item whose tag is typed, e.g. the id handed to its command when the item is chosen.
/// </summary>
public class DelegatedMenuItem<TTag> : DelegatedMenuItem, IDelegatedMenuItem<TTag>
{
    public DelegatedMenuItem(string text, bool isCheckable, TTag tag, IObservable<bool> shouldShow = null)
        : base(text, isCheckable, shouldShow)
    {
        base.Tag = tag;
    }

    public new TTag Tag => (TTag)base.Tag;
}
