/*
 * Helpers for walking the WPF visual tree. They search up the tree for an ancestor, lazily search
 * down for descendants, and detach an element from a container parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Extensions;

public static class VisualTreeExtensions
{
    public static T? GetVisualAncestor<T>(this DependencyObject d) where T : class
    {
        // The search starts at the parent, so d itself is never returned even when it matches T.
        DependencyObject? current = VisualTreeHelper.GetParent(d);
        while (current != null)
        {
            if (current is T ret)
            {
                return ret;
            }
            current = VisualTreeHelper.GetParent(current);
        }
        return default;
    }

    public static DependencyObject? GetVisualAncestor(this DependencyObject d, Type type)
    {
        DependencyObject? current = VisualTreeHelper.GetParent(d);
        while (current != null)
        {
            var haveType = current.GetType();
            // A match is the exact type or a subclass of it; IsSubclassOf is false for interfaces,
            // so an interface type never matches.
            if (haveType == type || haveType.IsSubclassOf(type))
            {
                return current;
            }
            current = VisualTreeHelper.GetParent(current);
        }
        return null;
    }

    public static T? GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
    {
        // Enumeration is lazy, so the walk stops at the first match instead of visiting the whole
        // subtree.
        return d.GetVisualDescendents<T>().FirstOrDefault();
    }

    /// <summary>
    /// Depth-first in child order: each child is yielded before its own descendants, and the walk
    /// goes on below a match. The starting object itself is never included, and a leaf yields
    /// nothing.
    /// </summary>
    public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d) where T : DependencyObject
    {
        int cCount = VisualTreeHelper.GetChildrenCount(d);

        for (int i = 0; i < cCount; i++)
        {
            var child = VisualTreeHelper.GetChild(d, i);

            if (child is T ret)
                yield return ret;

            foreach (var childInChild in child.GetVisualDescendents<T>())
                yield return childInChild;
        }
    }

    /// <summary>
    /// The parent's kind decides how the child is detached, and only the first matching kind is
    /// used. Single-content parents clear their content only when it is this child, and any other
    /// parent type is left unchanged.
    /// </summary>
    public static void RemoveChild(this DependencyObject parent, UIElement child)
    {
        if (parent is Panel panel)
        {
            panel.Children.Remove(child);
            return;
        }

        if (parent is Decorator decorator)
        {
            if (decorator.Child == child)
            {
                decorator.Child = null;
            }
            return;
        }

        if (parent is ContentPresenter presenter)
        {
            if (Equals(presenter.Content, child))
            {
                presenter.Content = null;
            }
            return;
        }

        if (parent is ContentControl control)
        {
            if (Equals(control.Content, child))
            {
                control.Content = null;
            }
            return;
        }

        if (parent is ItemsControl itemsControl)
        {
            itemsControl.Items.Remove(child);
        }
    }
}
