/*
 * Shows a popup of e-mail suggestions under a text box that holds comma- or space-separated
 * addresses. Handlers on the target text box are moved whenever TargetTextBox changes. On each
 * edit they find the token around the caret, write it to SuggestionQuery, and open the popup if
 * Suggestions has items. Picking a list item replaces that token through ApplySuggestion and gives
 * focus back to the text box. The popup closes on clicks outside it and the text box, on host
 * window moves or state changes, and on focus loss, except while the mouse is pressed inside
 * LayoutRoot.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Interaction logic for SuggestionsPopup.xaml
/// </summary>
public sealed partial class SuggestionsPopup : Popup
{
    public static readonly DependencyProperty SuggestionQueryProperty =
        For<SuggestionsPopup>.Register<string>(v => v.SuggestionQuery, string.Empty);

    public static readonly DependencyProperty SuggestionsProperty =
        For<SuggestionsPopup>.Register<ObservableCollection<EmailSuggestionVM>>(v => v.Suggestions, null,
            FrameworkPropertyMetadataOptions.AffectsRender);

    /// <summary>
    /// Changing the target detaches every listener from the old text box and attaches them to the
    /// new one through TargetTextChanged.
    /// </summary>
    public static readonly DependencyProperty TargetTextBoxProperty =
        For<SuggestionsPopup>.Register<TextBox>(v => v.TargetTextBox, null,
            (popup, args) => TargetTextChanged(popup, args));

    /// <summary>
    /// Cleared while the left button is down inside LayoutRoot and set again on mouse up. This way
    /// a click on a suggestion, which takes focus from the text box, does not close the popup
    /// first.
    /// </summary>
    private bool _closePopupOnTextBoxFocusLost = true;

    /// <summary>
    /// Ensures that only the first focus of the text box takes the delayed open path.
    /// </summary>
    private bool _everOpened;

    public SuggestionsPopup()
    {
        InitializeComponent();

        Loaded += SuggestionsPopup_Loaded;
    }

    /// <summary>
    /// Matches any run of two or more commas or spaces, or a lone comma; a single space is not
    /// matched. For example, "a,b" and "a ,  b" both match.
    /// </summary>
    [GeneratedRegex("[, ]{2,}|[,]")]
    private static partial Regex RegexRepeatingCommasAndSpaces();

    private void SuggestionsPopup_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes at once, so the host-window hooks below are added only one time.
        Loaded -= SuggestionsPopup_Loaded;

        // The window hooks are attached only when the host is a DpiAwareWindow.
        if (Window.GetWindow(this) is DpiAwareWindow hostWindow)
        {
            hostWindow.PreviewMouseLeftButtonDown += HostWindow_PreviewMouseLeftButtonDown;
            hostWindow.LocationChanged += HostWindow_LocationChanged;
            hostWindow.StateChanged += HostWindow_StateChanged;
        }

        // TargetTextBox must be set by load time; if it is null, this throws and the popup gets no
        // anchor.
        PlacementTarget = TargetTextBox ?? throw new ArgumentNullException(nameof(TargetTextBox));
    }

    private void HostWindow_StateChanged(object sender, EventArgs e)
    {
        Close();
    }

    private void Close()
    {
        IsOpen = false;
    }

    private void Open()
    {
        // Never opens an empty or missing list, so a call to Open can leave the popup closed.
        if (Suggestions == null || Suggestions.Count == 0)
        {
            return;
        }

        IsOpen = true;
    }

    private void HostWindow_LocationChanged(object sender, EventArgs e)
    {
        Close();
    }

    private void HostWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Presses on the popup content or on the text box keep it open. Any other left press in
        // the window closes it, and this preview handler runs before the element under the mouse
        // sees the press.
        if (!ClickedWithin(e, LayoutRoot) &&
            !ClickedWithin(e, TargetTextBox))
        {
            Close();
        }
    }

    public string SuggestionQuery
    {
        get => (string)GetValue(SuggestionQueryProperty);

        set => SetValue(SuggestionQueryProperty, value);
    }

    public ObservableCollection<EmailSuggestionVM> Suggestions
    {
        get => (ObservableCollection<EmailSuggestionVM>)GetValue(SuggestionsProperty);

        set => SetValue(SuggestionsProperty, value);
    }

    private static void TargetTextChanged(SuggestionsPopup suggestionsPopup,
        DependencyPropertyChangedEventArgs<TextBox> args)
    {
        if (args.OldValue != null)
            suggestionsPopup.SetListeners(args.OldValue, false);

        if (args.NewValue != null)
            suggestionsPopup.SetListeners(args.NewValue);
    }

    /// <summary>
    /// With doSet true it attaches the six handlers; with false it detaches the same six, so
    /// switching targets leaves nothing on the old box.
    /// </summary>
    private void SetListeners(TextBox textBox, bool doSet = true)
    {
        // handledEventsToo is true, so the handler still runs after the TextBox marks its own
        // mouse-down as handled. RemoveHandler matches the new delegate by target and method.
        if (doSet)
            textBox.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(TargetTextBoxMouseLeftButtonDown),
                true);
        else
            textBox.RemoveHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(TargetTextBoxMouseLeftButtonDown));

        if (doSet)
            textBox.SizeChanged += TargetTextBoxSizeChanged;
        else
            textBox.SizeChanged -= TargetTextBoxSizeChanged;

        if (doSet)
            textBox.LostFocus += TargetTextBoxLostFocus;
        else
            textBox.LostFocus -= TargetTextBoxLostFocus;

        if (doSet)
            textBox.GotFocus += TargetTextBoxOnGotFocus;
        else
            textBox.GotFocus -= TargetTextBoxOnGotFocus;

        if (doSet)
            textBox.MouseDoubleClick += TargetTextBoxMouseDoubleClick;
        else
            textBox.MouseDoubleClick -= TargetTextBoxMouseDoubleClick;

        if (doSet)
            textBox.TextChanged += TargetTextBoxOnTextChangedByUser;
        else
            textBox.TextChanged -= TargetTextBoxOnTextChangedByUser;
    }

    private void TargetTextBoxOnTextChangedByUser(object sender, TextChangedEventArgs textChangedEventArgs)
    {
        // If the caret sits between separators or the text is empty, there is no token, and the
        // query and popup stay as they are.
        if (!TrySelectItem(TargetTextBox.Text, TargetTextBox.CaretIndex, out var startIndex, out var endIndex))
            return;

        var query = TargetTextBox.Text.Substring(startIndex, endIndex - startIndex + 1);

        SuggestionQuery = query;

        // Suggestions is read after the query is set. When it has items, the list scrolls back to
        // its first item and then opens.
        if (Suggestions is { Count: > 0 })
        {
            LstViewSuggestions.ScrollIntoView(Suggestions[0]);
            Open();
        }
    }

    private void TargetTextBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (TrySelectItem(TargetTextBox.Text, TargetTextBox.CaretIndex, out var startIndex, out var endIndex))
        {
            // Marking the event handled replaces the text box's default double-click selection
            // with the whole token under the caret.
            e.Handled = true;
            TargetTextBox.SelectionStart = startIndex;
            TargetTextBox.SelectionLength = endIndex - startIndex + 1;
        }
    }

    /// <summary>
    /// Scans backward from startIndex, inclusive, to 0 and returns the first position holding any
    /// of the given characters. It returns -1 when nothing matches or when startIndex is outside
    /// the string, including -1 itself and any index in an empty string.
    /// </summary>
    private static int PrevIndexOfAny(string str, char[] anyOf, int startIndex)
    {
        if (startIndex < 0 || startIndex > str.Length - 1)
        {
            return -1;
        }

        for (var i = startIndex; i >= 0; i--)
        {
            for (var j = 0; j < anyOf.Length; j++)
            {
                if (str[i] == anyOf[j])
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds the inclusive bounds of the comma- or space-delimited token that touches the caret,
    /// and returns false when that token is empty.
    /// </summary>
    private static bool TrySelectItem(string text, int caretIndex, out int selStartInclusive, out int selEndInclusive)
    {
        selStartInclusive = -1;
        selEndInclusive = -2;

        // The caret may equal text.Length, meaning the caret is at the end of the text.
        if (caretIndex < 0 || caretIndex > text.Length)
        {
            return false;
        }

        var seperators = new[] { ',', ' ' };

        // The start is one past the nearest separator before the caret, or 0 when there is none. A
        // caret of 0 passes -1, which PrevIndexOfAny rejects.
        selStartInclusive = PrevIndexOfAny(text, seperators, caretIndex - 1);
        if (selStartInclusive != -1)
            selStartInclusive++;
        else
            selStartInclusive = 0;

        // The end is one before the first separator at or after the caret, or the last index when
        // there is none.
        selEndInclusive = text.IndexOfAny(seperators, caretIndex);
        if (selEndInclusive != -1)
            selEndInclusive--;
        else
            selEndInclusive = text.Length - 1;

        // Example: for "a, " with the caret at 3, the start is 3 and the end is 2, so no token is
        // found. For empty text, the end is -1, so no token is found either.
        if (selEndInclusive >= selStartInclusive)
            return true;

        // With -1 and -2, endIndex - startIndex + 1 equals zero for any caller that still uses the
        // bounds.
        selStartInclusive = -1;
        selEndInclusive = -2;
        return false;
    }

    private void TargetTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
        if (_closePopupOnTextBoxFocusLost)
        {
            Close();
        }
    }

    private void TargetTextBoxOnGotFocus(object sender, RoutedEventArgs routedEventArgs)
    {
        // The first focus opens after 500 ms, and later focuses open immediately. The awaiter's
        // continuation resumes on the captured UI context, so Open can set IsOpen there.
        if (!_everOpened)
        {
            _everOpened = true;
            Task.Delay(500).GetAwaiter().OnCompleted(Open);
        }
        else
        {
            Open();
        }
    }

    private void TargetTextBoxSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // When the box's height changes while the popup is open, it is closed and reopened so it
        // is placed again against the new size.
        if (e.HeightChanged && IsOpen)
        {
            Close();
            Open();
        }
    }

    /// <summary>
    /// This handler runs even though the TextBox handles the press itself, so clicking into the box
    /// reopens the popup.
    /// </summary>
    private void TargetTextBoxMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Open();
    }

    public TextBox TargetTextBox
    {
        get => (TextBox)GetValue(TargetTextBoxProperty);

        set => SetValue(TargetTextBoxProperty, value);
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The text box gets focus back after 100 ms whether or not an item was added.
        Task.Delay(100).GetAwaiter().OnCompleted(() => { Keyboard.Focus(TargetTextBox); });

        if (e.AddedItems.Count <= 0)
            return;

        var clickedSuggestion = (EmailSuggestionVM)e.AddedItems[0];

        // Clearing the selection lets the same suggestion be picked again. The resulting
        // SelectionChanged event has no added items and returns early above.
        LstViewSuggestions.SelectedItem = null;

        ApplySuggestion(clickedSuggestion);
    }

    private void ApplySuggestion(EmailSuggestionVM clickedSuggestion)
    {
        var text = TargetTextBox.Text;
        // Detaching the handler keeps the programmatic Text assignment below from running the
        // query logic again. The finally block reattaches it even if an exception is thrown.
        TargetTextBox.TextChanged -= TargetTextBoxOnTextChangedByUser;

        try
        {
            int caretIndex;
            if (TrySelectItem(text, TargetTextBox.CaretIndex, out var startIndex, out var endIndex))
            {
                text = text.Remove(startIndex, endIndex - startIndex + 1);
                text = text.Insert(startIndex, clickedSuggestion.Email);
                caretIndex = startIndex + clickedSuggestion.Email.Length;
            }
            else if (string.IsNullOrWhiteSpace(text.Substring(TargetTextBox.CaretIndex)))
            {
                // Reached when only whitespace follows the caret. The address is appended after ",
                // ", or it becomes the whole text if the text is blank.
                text = !string.IsNullOrWhiteSpace(text)
                    ? text += ", " + clickedSuggestion.Email
                    : (clickedSuggestion.Email ?? "");
                caretIndex = text.Length;
            }
            else
            {
                // Used when the caret is between separators with text after it. The address is
                // inserted there, and the caret stays at the start of the inserted address.
                text = text.Insert(TargetTextBox.CaretIndex, clickedSuggestion.Email ?? "");
                caretIndex = TargetTextBox.CaretIndex;
            }

            // Normalizes separators. For example, appending to "a, " yields "a, , c@d", which
            // becomes "a, c@d", and "a,b" becomes "a, b".
            text = RegexRepeatingCommasAndSpaces().Replace(text, ", ");

            TargetTextBox.Text = text;
            TargetTextBox.CaretIndex = caretIndex;
            Keyboard.Focus(TargetTextBox);
        }
        finally
        {
            TargetTextBox.TextChanged += TargetTextBoxOnTextChangedByUser;
        }
    }

    /// <summary>
    /// Tests the mouse position relative to the element against its rendered size. The edges count
    /// as inside.
    /// </summary>
    private bool ClickedWithin(MouseButtonEventArgs e, FrameworkElement hitTarget)
    {
        var mousePositionInTarget = e.MouseDevice.GetPosition(hitTarget);
        return mousePositionInTarget.Y >= 0 && mousePositionInTarget.X >= 0 &&
               mousePositionInTarget.Y <= hitTarget.ActualHeight &&
               mousePositionInTarget.X <= hitTarget.ActualWidth;
    }

    private void LayoutRoot_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Keeps the popup open through the focus loss that a press on a suggestion causes.
        if (ClickedWithin(e, LayoutRoot))
            _closePopupOnTextBoxFocusLost = false;
    }

    private void LayoutRoot_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Restores close-on-focus-loss after any mouse-up in the popup.
        _closePopupOnTextBoxFocusLost = true;
    }
}
