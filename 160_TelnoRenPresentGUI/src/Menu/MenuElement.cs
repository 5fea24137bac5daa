/*
 * Builds a tree of menu entries over WPF elements. Activating an entry shows its direct children.
 * Deactivating an entry unchecks it if it is a toggle button, then collapses and deactivates its
 * whole subtree. Each entry listens to its own ActiveChanged, and through AddChild a parent also
 * listens to each child's, so activating one sibling deactivates the others. Roots sit at level 0,
 * start visible and are their own parent; children start collapsed one level below their parent.
 */
namespace TelnoRen.Present.GUI.Menu
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class MenuElement
    {
        public delegate void ActiveHandler(MenuElement menuElement, bool active);

        public event ActiveHandler ActiveChanged;

        private void InvokeActiveHandlerEvent(MenuElement menuElement, bool isActive)
        {
            var handler = ActiveChanged;
            if (handler != null)
            {
                handler(menuElement, isActive);
            }
        }

        private List<MenuElement> children = new List<MenuElement>();
        private MenuElement parent;

        private bool active;
        public bool Active
        {
            get { return active; }
            // ActiveChanged is raised on every set, even when the value does not change, so
            // setting false again collapses the subtree again.
            set { active = value; InvokeActiveHandlerEvent(this, value); }
        }

        public MenuElement Parent
        {
            get { return parent; }
        }

        public List<MenuElement> Children
        {
            get { return children; }
        }

        private UIElement element;
        public UIElement Element
        {
            get { return element; }
        }

        public string Header { get; set; }
        public int Level { get; set; }

        public MenuElement(MenuElement parent, FrameworkElement uiElement, string header)
        {
            uiElement.Tag = this;
            Header = header;
            element = uiElement;
            ActiveChanged += MenuElement_ActiveChanged;
            if (parent == null)
            {
                Level = 0;
                // A root is its own Parent, so Parent is never null; code walking upwards must
                // stop when Parent equals the entry itself.
                this.parent = this;
                element.Visibility = Visibility.Visible;
            }
            else
            {
                this.parent = parent;
                Level = this.parent.Level + 1;
                this.parent.AddChild(this);
                element.Visibility = Visibility.Collapsed;
            }
        }

        void MenuElement_ActiveChanged(MenuElement menuElement, bool isActive)
        {
            if (isActive == false)
            {
                if ((menuElement.element) is ToggleButton)
                {
                    ((menuElement.element) as ToggleButton).IsChecked = false;
                }
                DeactivateChildren();
            }
            else
            {
                MakeChildrenVisible();
            }
        }

        private void MakeChildrenVisible()
        {
            foreach (MenuElement child in children)
            {
                child.element.Visibility = Visibility.Visible;
            }
        }

        private void DeactivateChildren()
        {
            foreach (MenuElement child in children)
            {
                // Setting a child inactive runs that child's own handler, which unchecks it if it
                // is a toggle button and collapses its descendants.
                child.Active = false;
                child.element.Visibility = Visibility.Collapsed;
                child.DeactivateChildren();
            }
        }

        private void AddChild(MenuElement child)
        {
            children.Add(child);
            child.ActiveChanged += child_ActiveChanged;
        }

        void child_ActiveChanged(MenuElement menuElement, bool isActive)
        {
            if (isActive)
            {
                // Example: with siblings A, B and C under one parent, activating B sets A and C
                // inactive, which collapses their subtrees; B is skipped.
                foreach (MenuElement element in children)
                {
                    if (menuElement != element)
                    {
                        element.Active = false;
                    }
                }
            }
        }

        public override string ToString()
        {
            return Header;
        }
    }
}
