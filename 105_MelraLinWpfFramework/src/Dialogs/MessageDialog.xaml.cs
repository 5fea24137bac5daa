/*
 * Backs a themed message box window whose public methods choose the visible buttons, their labels
 * and the icon, and whose click handlers record the pressed button in Result before closing. The
 * first dialog built merges the theme's resource dictionary into the application resources if it
 * is not already there. CollapseUnusedButtons handles one of four button sets: it sets which
 * buttons show, which one answers Enter and Escape, and which has focus. SetButtonTexts relabels
 * those buttons by position.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Processes;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;

namespace MelraLin.WpfFramework.Dialogs;

public sealed partial class MessageDialog : CustomWindow
{
    /// <summary>
    /// The factory runs once, on the first construction. A missing ThicknessToDoubleConverter key
    /// is taken as a sign that the theme is absent, so the dictionary is loaded and merged
    /// application-wide. The value reports whether that load happened.
    /// </summary>
    private static readonly Lazy<bool> LoadThemeIfNeeded = new Lazy<bool>(() =>
    {
        if (Application.Current.TryFindResource("ThicknessToDoubleConverter") == null)
        {
            var rd = Application.LoadComponent(new Uri("MotionCatalyst.Present;component/themes/generic.xaml", UriKind.Relative)) as ResourceDictionary;
            Application.Current.Resources.MergedDictionaries.Add(rd);
            return true;
        }

        return false;
    });

    /// <summary>
    /// Static and settable, so assigning it replaces the service for all code that reads this
    /// property.
    /// </summary>
    public static IMessageDialogService Current { get; set; } = new MessageDialogService();

    public MessageDialog()
    {
        // Done before InitializeComponent so resource lookups made while the markup loads can find
        // the merged theme.
        if (LoadThemeIfNeeded.Value)
        {
            Log.Present.Debug("Force loaded needed WPF resources");
        }

        InitializeComponent();

        YesButton.Click += YesButton_Click;
        NoButton.Click += NoButton_Click;
        CancelButton.Click += CancelButton_Click;
        OkButton.Click += OkButton_Click;
        MouseMove += DialogMouseMove;
        // This is only the initial focus; CollapseUnusedButtons later moves it to the default
        // button of the chosen set.
        MenuButtonStackPanel.Focus();
    }

    public MessageBoxResult Result { get; set; }

    /// <summary>
    /// Shows the icon of the message kind beside the text: the theme's brush keyed by the icon name
    /// (e.g. "Warning"); no icon collapses the image.
    /// </summary>
    public void ShowDescriptionImage(MessageBoxImage icon)
    {
        if (icon == MessageBoxImage.None)
        {
            ImageRectangle.Visibility = Visibility.Collapsed;
            return;
        }

        // If no resource matches the icon name, the cast yields null and the rectangle is shown
        // with no fill.
        ImageRectangle.Fill = TryFindResource(icon.ToString()) as System.Windows.Media.Brush;
        ImageRectangle.Visibility = Visibility.Visible;
    }

    public void CollapseUnusedButtons(MessageBoxButton type)
    {
        // Every Enter and Escape flag is cleared first, so a repeated call with another set never
        // leaves two default or cancel buttons active.
        YesButton.IsDefault = false;
        NoButton.IsDefault = false;
        OkButton.IsDefault = false;
        CancelButton.IsDefault = false;
        YesButton.IsCancel = false;
        NoButton.IsCancel = false;
        OkButton.IsCancel = false;
        CancelButton.IsCancel = false;

        switch (type)
        {
            case MessageBoxButton.OK:
                {
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.IsDefault = true;
                    OkButton.Focus();
                    break;
                }
            case MessageBoxButton.YesNo:
                {
                    CancelButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Collapsed;
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    YesButton.IsDefault = true;
                    // This set has no Cancel button, so No takes the Escape role and pressing
                    // Escape results in No.
                    NoButton.IsCancel = true;
                    YesButton.Focus();
                    break;
                }
            case MessageBoxButton.YesNoCancel:
                {
                    OkButton.Visibility = Visibility.Collapsed;
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    YesButton.IsDefault = true;
                    CancelButton.IsCancel = true;
                    YesButton.Focus();
                    break;
                }
            case MessageBoxButton.OKCancel:
                {
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    OkButton.IsDefault = true;
                    CancelButton.IsCancel = true;
                    OkButton.Focus();
                    break;
                }
            default:
                {
                    // Other values throw here, after the default and cancel flags have already
                    // been cleared.
                    throw new ArgumentOutOfRangeException("type", type, null);
                }
        }
    }

    public void SetButtonTexts(string[] buttonTexts, MessageBoxButton buttons)
    {
        // A null or empty array keeps the labels the buttons already carry.
        if (buttonTexts == null || 
            buttonTexts.Length == 0)
        {
            return;
        }

        // Texts map by position: the first goes to OK or Yes, the second to Cancel or No, and the
        // third to Cancel. For example, YesNoCancel with {"Save","Discard","Back"} labels Yes, No
        // and Cancel in that order. An array shorter than the set throws IndexOutOfRangeException
        // after the earlier labels are set, and extra entries are ignored.
        switch (buttons)
        {
            case MessageBoxButton.OK:
                {
                    OkButton.Content = buttonTexts[0];
                    break;
                }
            case MessageBoxButton.OKCancel:
                {
                    OkButton.Content = buttonTexts[0];
                    CancelButton.Content = buttonTexts[1];
                    break;
                }
            case MessageBoxButton.YesNo:
                {
                    YesButton.Content = buttonTexts[0];
                    NoButton.Content = buttonTexts[1];
                    break;
                }
            case MessageBoxButton.YesNoCancel:
                {
                    YesButton.Content = buttonTexts[0];
                    NoButton.Content = buttonTexts[1];
                    CancelButton.Content = buttonTexts[2];
                    break;
                }
            default:
                {
                    throw new ArgumentOutOfRangeException("buttons", buttons, null);
                }
        }
    }

    private void CancelButton_Click(
        object sender, 
        RoutedEventArgs e)
    {
        // Result is set before Close so a caller reading it after the window closes sees the
        // chosen button; the other click handlers follow the same order.
        Result = MessageBoxResult.Cancel;
        Close();
    }

    private void DialogMouseMove(
        object sender, 
        MouseEventArgs e)
    {
        // A null Cursor falls back to the inherited one, so the hand shows only while the pointer
        // is over the link.
        Cursor = LinkTextBlock.IsMouseOver ? Cursors.Hand : null;
    }

    private void LinkTextBlock_PreviewMouseDown(
        object sender, 
        MouseButtonEventArgs e)
    {
        // open the link
        try
        {
            // The link's displayed text is passed as is, with an empty second argument. Any
            // exception is logged at debug level and swallowed, so a failed launch leaves the
            // dialog open.
            ProcessExtensions.Start(LinkTextBlock.Text, "");
        }
        catch (Exception ex)
        {
            Log.Present.Debug(ex, "Go to web failed");
        }
    }

    private void NoButton_Click(
        object sender, 
        RoutedEventArgs e)
    {
        Result = MessageBoxResult.No;
        Close();
    }

    private void OkButton_Click(
        object sender, 
        RoutedEventArgs e)
    {
        Result = MessageBoxResult.OK;
        Close();
    }

    private void YesButton_Click(
        object sender, 
        RoutedEventArgs e)
    {
        Result = MessageBoxResult.Yes;
        Close();
    }
}
