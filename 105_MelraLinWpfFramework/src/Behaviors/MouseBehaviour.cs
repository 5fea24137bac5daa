/*
 * Lets XAML bind a command to right-button presses on an element. Setting the attached value
 * subscribes a shared handler to the element's PreviewMouseDown. That handler reads the command
 * back from the element and runs it.
 */
using System.Windows;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Behaviors
{
	public static class MouseBehaviour
	{
		public static readonly DependencyProperty PreviewMouseDownRightClickProperty = DependencyProperty.RegisterAttached("PreviewMouseDownRightClickCommand",typeof(ICommand),typeof(MouseBehaviour),new FrameworkPropertyMetadata(PreviewMouseDownRightClickCommandChanged));

		/// <summary>
		/// Swapping one command for another removes and then re-adds the same static handler, so it
		/// stays subscribed once. Clearing to null unsubscribes. Targets that are not
		/// FrameworkElements get no handler.
		/// </summary>
		private static void PreviewMouseDownRightClickCommandChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
		{
			if (d is FrameworkElement element)
			{
				if(e.OldValue != null)
				{
					element.PreviewMouseDown -= ElementPreviewMouseDownRightClick;
				}
				if(e.NewValue != null)
				{
					element.PreviewMouseDown += ElementPreviewMouseDownRightClick;
				}
			}
		}

		private static void ElementPreviewMouseDownRightClick(object sender,MouseButtonEventArgs e)
		{
			// PreviewMouseDown fires for every button, so the handler only goes on while the right
			// button is down.
			if (e.RightButton != MouseButtonState.Pressed)
			{
				return;
			}
			ICommand command = GetPreviewMouseDownRightClickCommand((FrameworkElement)sender);
			if (command == null)
			{
				return;
			}
			// The command is always queried and run with a null parameter.
			if (command.CanExecute(null))
			{
				command.Execute(null);
			}
		}

		public static void SetPreviewMouseDownRightClickCommand(UIElement element,ICommand value)
		{
			element.SetValue(PreviewMouseDownRightClickProperty,value);
		}

		private static ICommand GetPreviewMouseDownRightClickCommand(UIElement element)
		{
			return (ICommand)element.GetValue(PreviewMouseDownRightClickProperty);
		}
	}
}
