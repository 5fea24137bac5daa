/*
 * A context menu item that forms a tree. Each item holds a mutable list of children and an
 * object-typed Parent, plus a command, text, tag, and check and selection state. It has calls to
 * select or deselect all children and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.ContextMenu;

public interface IDelegatedMenuItem : IDisposable
{
    List<IDelegatedMenuItem> Children { get; }

    ICommand Command { get; set; }

    bool HasChildren { get; }

    bool HasEnabledChildren { get; }

    bool IsCheckable { get; }

    bool IsChecked { get; set; }

    bool IsSelected { get; set; }

    bool IsVisible { get; }

    object Parent { get; set; }

    object Tag { get; set; }

    string Text { get; set; }

    void DeSelectAllChildren();

    void SelectAllChildren();
}
