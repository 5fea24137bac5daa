/*
 * Maps the BookmarkState property onto the template's visual states. Each change is recorded in
 * _currentState and applied to the template element named "border", and OnApplyTemplate reapplies
 * the recorded state once a template exists. The button also shifts itself left by half its new
 * width after a resize.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
[TemplateVisualState(Name = "Default", GroupName = "BookmarkStates")]
[TemplateVisualState(Name = "Analyzed", GroupName = "BookmarkStates")]
[TemplateVisualState(Name = "UserDefined", GroupName = "BookmarkStates")]
public sealed class BookmarkButton : Button
{
	/// <summary>
	/// Last requested state, kept so OnApplyTemplate can apply it to a freshly built template.
	/// </summary>
	private BookmarkButtonState _currentState = BookmarkButtonState.Default;

	public static readonly DependencyProperty BookmarkTimeProperty = For<BookmarkButton>.Register(v => v.BookmarkTime, default(TimeSpan?));
	[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
	public TimeSpan? BookmarkTime
	{
		get => (TimeSpan?)GetValue(BookmarkTimeProperty);
		set => SetValue(BookmarkTimeProperty, value);
	}

	public static readonly DependencyProperty BookmarkTypeIDProperty = For<BookmarkButton>.Register(v => v.BookmarkTypeID, default(Guid));
	[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
	public Guid BookmarkTypeID
	{
		get => (Guid)GetValue(BookmarkTypeIDProperty);
		set => SetValue(BookmarkTypeIDProperty, value);
	}

	public static readonly DependencyProperty BookmarkStateProperty = For<BookmarkButton>.Register(v => v.BookmarkState, default(BookmarkButtonState), BookmarkButtonStateChanged);
	public BookmarkButtonState BookmarkState
	{
		get => (BookmarkButtonState?)GetValue(BookmarkStateProperty) ?? BookmarkButtonState.Default;
		set => SetValue(BookmarkStateProperty, value);
	}


	public BookmarkButton()
	{
		// Uses the default Button style instead of looking up one keyed to this class.
		DefaultStyleKey = typeof(Button);
		SizeChanged += OnSizeChanged;
	}
	public override void OnApplyTemplate()
	{
	    base.OnApplyTemplate();
		UpdateState(_currentState, this);
		}


	private static void BookmarkButtonStateChanged(BookmarkButton d, DependencyPropertyChangedEventArgs<BookmarkButtonState> e)
	{
		d?.UpdateState(e.NewValue, d);
	}

	
	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		// Both height and width must change by more than 1; for example 40x20 to 80x20 returns
		// here and keeps the old offset.
		if (Math.Abs(e.NewSize.Height - e.PreviousSize.Height) <= 1) return;
		if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) <= 1)   return;
		// Centres the button on its layout position: a new width of 80 gives an X offset of -40.
		var tool = new System.Windows.Media.TranslateTransform(-e.NewSize.Width /2, 0);
		tool.Freeze();
		RenderTransform = tool;
	}

	
    private void UpdateState(BookmarkButtonState state, BookmarkButton button)
    {
	    _currentState = state;

	    // Without a template or an element named "border", the state is only recorded.
	    if (Template?.FindName("border", button) is Border border)
	    {
		    // The enum name must match a TemplateVisualState name; false applies the state without
		    // transitions.
		    VisualStateManager.GoToElementState(border, state.ToString(), false);
	    }
    }
}
