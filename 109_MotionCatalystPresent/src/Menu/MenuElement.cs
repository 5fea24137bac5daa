/*
 * Builds a tree of menu nodes, each wrapping a UI element and storing itself in the element's Tag.
 * A root is level 0 and is its own parent. A child gets its parent's level plus one, registers
 * with the parent and starts collapsed. Setting Active raises ActiveChanged, which two handlers
 * receive. The node's own handler shows its direct children on activation, or unchecks a toggle
 * button and collapses and deactivates all descendants on deactivation. The parent's handler
 * deactivates the activated node's siblings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MotionCatalyst.Present.Menu;

public class MenuElement
{
    public delegate void ActiveHandler(MenuElement menuElement, bool active);
    public event ActiveHandler? ActiveChanged;
    private bool active;

    private void InvokeActiveHandlerEvent(MenuElement menuElement, bool isActive)
    {
        ActiveChanged?.Invoke(menuElement, isActive);
    }

    public MenuElement(MenuElement? parent, FrameworkElement uiElement, string header)
    {
        // Lets code that only has the UI element, such as click handlers, find its menu node.
        uiElement.Tag = this;
        Header = header;
        Element = uiElement;
        // The node's own handler is subscribed before AddChild adds the parent's, so on activation
        // a node's children are shown before its siblings are deactivated.
        ActiveChanged += MenuElement_ActiveChanged;

        if (parent is null)
        {
            Level = 0;
            // A root points to itself rather than null, so Parent is never null.
            Parent = this;
        }
        else
        {
            Parent = parent;
            Level = Parent.Level + 1;
            Parent.AddChild(this);
            // Non-root items stay hidden until their parent becomes active and MakeChildrenVisible
            // runs.
            Element.Visibility = Visibility.Collapsed;
        }
    }

    private void MenuElement_ActiveChanged(MenuElement menuElement, bool isActive)
    {
        if (!isActive)
        {
            if (menuElement.Element is ToggleButton toggleButton)
                toggleButton.IsChecked = false;
            DeactivateChildren();
        }
        else
        {
            MakeChildrenVisible();
        }
    }

    private void MakeChildrenVisible()
    {
        foreach (MenuElement child in Children)
        {
            child.Element.Visibility = Visibility.Visible;
        }
    }

    private void DeactivateChildren()
    {
        foreach (MenuElement child in Children)
        {
            // Setting Active raises the child's event, so its own handler and this node's sibling
            // handler also run. Every descendant is collapsed whether or not it was active.
            child.Active = false;
            child.Element.Visibility = Visibility.Collapsed;
            child.DeactivateChildren();
        }
    }

    public List<MenuElement> Children { get; } = [];

    public bool Active
    {
        get => active;
        set
        {
            // The event is raised on every assignment, even when the value is unchanged, so
            // setting false again collapses the subtree again.
            active = value;
            InvokeActiveHandlerEvent(this, value);
        }
    }

    public MenuElement Parent { get; }
    public UIElement Element { get; }
    public string Header { get; set; }
    public int Level { get; set; }

    private void AddChild(MenuElement child)
    {
        Children.Add(child);
        child.ActiveChanged += child_ActiveChanged;
    }

    /// <summary>
    /// Example: A has children B and C, and B is active. Setting C.Active = true first shows C's
    /// children, then this handler on A sets B.Active = false, which collapses B's subtree.
    /// </summary>
    private void child_ActiveChanged(MenuElement menuElement, bool isActive)
    {
        if (isActive)
        {
            foreach (MenuElement child in Children)
            {
                if (menuElement != child)
                    child.Active = false;
            }
        }
    }

    public override string ToString()
    {
        return Header;
    }
}
