using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// An Expander that automatically hides when all its child controls are collapsed/hidden.
/// Monitors visibility changes of children and updates its own visibility accordingly.
/// </summary>
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed class AutoHidingExpander : Expander
{
	private Panel? _contentPanel;
	public AutoHidingExpander()
	{
		// Wiring happens on Loaded so that Content set from XAML is already in place. Only
		// children present at that moment are watched; children added later are not.
		Loaded += OnLoaded;
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		if (Content is not Panel panel)  return;
		_contentPanel = panel;
		SubscribeToChildrenVisibilityChanges(panel);
		UpdateExpanderVisibility();
	}

	private void SubscribeToChildrenVisibilityChanges(Panel panel)
	{
		foreach (var child in panel.Children)
		{
			if (child is not FrameworkElement element)  continue;
			// Visibility alone is not enough: a child can stay Visible yet lay out to zero size,
			// so the actual dimensions are watched too.
			DependencyPropertyDescriptor.FromProperty(VisibilityProperty, element.GetType())?.AddValueChanged(element, OnChildPropertyChanged);
			DependencyPropertyDescriptor.FromProperty(ActualHeightProperty, element.GetType())?.AddValueChanged(element, OnChildPropertyChanged);
			DependencyPropertyDescriptor.FromProperty(ActualWidthProperty, element.GetType())?.AddValueChanged(element, OnChildPropertyChanged);
		}
	}

	private void OnChildPropertyChanged(object? sender, EventArgs e)
	{
		UpdateExpanderVisibility();
	}

	private void UpdateExpanderVisibility()
	{
		// Stays null when Content is not a Panel. In that case the expander's visibility is never
		// changed.
		if (_contentPanel is null) return;

		var hasVisibleChild = false;

		foreach (var child in _contentPanel.Children)
		{
			// A child counts only if it is Visible and has a non-zero height or width. A Visible
			// child measured at 0x0 is treated as hidden. A Visible child that is not laid out
			// because this expander hides it cannot be measured, so it counts.
			if (child is not FrameworkElement { Visibility: Visibility.Visible } element || !(element.ActualHeight > 0 || element.ActualWidth > 0 || !element.IsVisible))
			{	continue;	}

			hasVisibleChild = true;
			break;
		
		}

		// An empty panel, or one with no qualifying child, collapses the expander.
		Visibility = hasVisibleChild ? Visibility.Visible : Visibility.Collapsed;

		// Also collapse the expander if all content is hidden
		if (!hasVisibleChild)
		{	IsExpanded = false;	}
	}
	protected override void OnContentChanged(object? oldContent, object? newContent)
	{
		base.OnContentChanged(oldContent, newContent);

		// Handlers are removed from the old panel's children first, so detached children no longer
		// drive this expander.
		if (oldContent is Panel oldPanel)
		{
			UnsubscribeFromChildrenVisibilityChanges(oldPanel);
		}

		if (newContent is Panel newPanel)
		{
			_contentPanel = newPanel;
			SubscribeToChildrenVisibilityChanges(newPanel);
			UpdateExpanderVisibility();
		}
	}

	private void UnsubscribeFromChildrenVisibilityChanges(Panel panel)
	{
		foreach (var child in panel.Children)
		{
			if (child is not FrameworkElement element)   continue;
			
			DependencyPropertyDescriptor.FromProperty(VisibilityProperty, element.GetType())?.RemoveValueChanged(element, OnChildPropertyChanged);
			DependencyPropertyDescriptor.FromProperty(ActualHeightProperty, element.GetType())?.RemoveValueChanged(element, OnChildPropertyChanged);
			DependencyPropertyDescriptor.FromProperty(ActualWidthProperty, element.GetType())?.RemoveValueChanged(element, OnChildPropertyChanged);
			
		}
	}
}
