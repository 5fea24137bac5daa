/*
 * Button that shows one of three bookmark looks by moving an element named "border" in its
 * template between visual states. Setting BookmarkState runs the dependency property's change
 * callback into UpdateState. UpdateState records the state and switches the element once a
 * template is present. OnApplyTemplate replays the recorded state, so a state set before the
 * template exists still takes effect.
 */
namespace TelnoRen.Present.GUI.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using Services.Logging;
    using ViewModel.Interfaces;

    [TemplateVisualState(Name = "Default", GroupName = "BookmarkStates")]
    [TemplateVisualState(Name = "Analyzed", GroupName = "BookmarkStates")]
    [TemplateVisualState(Name = "UserDefined", GroupName = "BookmarkStates")]
    public class BookmarkButton : Button
    {
        /// <summary>
        /// WPF calls the change callback only when the value really changes, so the Default
        /// metadata value and the Default in _currentState start out matching.
        /// </summary>
        public static readonly DependencyProperty BookmarkStateProperty =
                    DependencyProperty.Register("BookmarkState", typeof(BookmarkButtonState), typeof(BookmarkButton),
                    new PropertyMetadata(BookmarkButtonState.Default, BookmarkButtonStateChanged));

        /// <summary>
        /// Last state passed to UpdateState, kept so that OnApplyTemplate can apply it again.
        /// </summary>
        private BookmarkButtonState _currentState = BookmarkButtonState.Default;

        public BookmarkButton()
        {
            // Uses Button's default style, so the template in effect must hold an element named
            // "border" that carries these visual states.
            DefaultStyleKey = typeof(Button);
        }

        #region Overrides of FrameworkElement

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateState(_currentState, this);
        }

        #endregion

        public BookmarkButtonState BookmarkState
        {
            get { return (BookmarkButtonState)GetValue(BookmarkStateProperty); }
            set { SetValue(BookmarkStateProperty, value); }
        }

        private static void BookmarkButtonStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as BookmarkButton;
            if (button != null)
            {
                button.UpdateState((BookmarkButtonState)e.NewValue, button);
            }
        }

        private void UpdateState(BookmarkButtonState state, BookmarkButton button)
        {
            // Recorded even when no border is found yet, so the state can be applied later.
            _currentState = state;

            // Without a template yet there is no border; OnApplyTemplate applies the state later.
            var border =
                button.Template?.FindName("border", button) as Border;

            if (border != null)
            {
                switch (state)
                {
                    case BookmarkButtonState.Default:
                        // The state change happens inside the log message: GoToElementState runs
                        // while the string is built, and its true or false result is what gets
                        // logged, so removing the log call would drop the change. Passing false
                        // jumps straight to the state without transition animations.
                        Log.Present.Debug("Change " + button.Name + " state to Default: " +
                            VisualStateManager.GoToElementState(border, "Default", false));
                        break;
                    case BookmarkButtonState.Analyzed:
                        Log.Present.Debug("Change " + button.Name + " state to Analyzed: " +
                            VisualStateManager.GoToElementState(border, "Analyzed", false));
                        break;
                    case BookmarkButtonState.UserDefined:
                        Log.Present.Debug("Change " + button.Name + " state to UserDefined: " +
                            VisualStateManager.GoToElementState(border, "UserDefined", false));
                        break;
                    default:
                        // Any other enum value changes no visual state and is only logged.
                        Log.Present.Debug("Unknown BookmarkButtonState in BookmarkButton.UpdateState");
                        break;
                }

            }
        }
    }
}
