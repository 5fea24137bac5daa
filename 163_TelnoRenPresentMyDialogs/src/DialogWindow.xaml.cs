/*
 * A WPF window base that adds four bool dependency properties controlling mouse and keyboard
 * behaviour. The constructor subscribes to left mouse button presses, which start a window drag
 * when AllowDragMove is set. OnKeyDown checks each flag in turn: it can swallow Alt+F4, close the
 * window on Enter or Escape, and then pass the event to the base handler.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.MyDialogs
{
	public class DialogWindow : Window
	{
		/// <summary>
		/// Registered without metadata, so each flag defaults to false until set.
		/// </summary>
		private static readonly DependencyProperty AllowDragMoveProperty = DependencyProperty.Register("AllowDragMoveProperty", typeof(bool), typeof(DialogWindow));

		private static readonly DependencyProperty OverrideAltF4Property = DependencyProperty.Register("OverrideAltF4Property", typeof(bool), typeof(DialogWindow));

		private static readonly DependencyProperty CloseOnEscapeProperty = DependencyProperty.Register("CloseOnEscapeProperty", typeof(bool), typeof(DialogWindow));

		private static readonly DependencyProperty CloseOnEnterProperty = DependencyProperty.Register("CloseOnEnterProperty", typeof(bool), typeof(DialogWindow));

		public bool OverrideAltF4
		{
			get
			{
				return (bool)base.GetValue(DialogWindow.OverrideAltF4Property);
			}
			set
			{
				base.SetValue(DialogWindow.OverrideAltF4Property, value);
			}
		}

		public bool CloseOnEscape
		{
			get
			{
				return (bool)base.GetValue(DialogWindow.CloseOnEscapeProperty);
			}
			set
			{
				base.SetValue(DialogWindow.CloseOnEscapeProperty, value);
			}
		}

		public bool CloseOnEnter
		{
			get
			{
				return (bool)base.GetValue(DialogWindow.CloseOnEnterProperty);
			}
			set
			{
				base.SetValue(DialogWindow.CloseOnEnterProperty, value);
			}
		}

		public bool AllowDragMove
		{
			get
			{
				return (bool)base.GetValue(DialogWindow.AllowDragMoveProperty);
			}
			set
			{
				base.SetValue(DialogWindow.AllowDragMoveProperty, value);
			}
		}

		public DialogWindow()
		{
			base.MouseLeftButtonDown += MessageDialog_MouseDown;
		}

		private void MessageDialog_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (AllowDragMove)
			{
				try
				{
					// DragMove throws InvalidOperationException if the left button is no longer
					// pressed, so any failure is only logged.
					DragMove();
				}
				catch (Exception ex)
				{
					Log.Present.Debug("Failed to drag move: " + ex);
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The key is read from the live keyboard state rather than from the event arguments.
			if (OverrideAltF4 && e.KeyboardDevice.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.F4))
			{
				e.Handled = true;
			}
			if (CloseOnEnter && Keyboard.IsKeyDown(Key.Return))
			{
				e.Handled = true;
				Close();
			}
			// The Enter and Escape checks are independent, so both can run Close in one call.
			if (CloseOnEscape && Keyboard.IsKeyDown(Key.Escape))
			{
				e.Handled = true;
				Close();
			}
			// The base handler still runs even after the event was marked handled.
			base.OnKeyDown(e);
		}
	}
}
