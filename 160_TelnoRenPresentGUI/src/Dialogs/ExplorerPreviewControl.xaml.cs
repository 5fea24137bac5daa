/*
 * Hosts a video element supplied by the view model beside a comments editor for the active take,
 * and ties the view model's event subscriptions to the DataContext and the load lifetime. Bind and
 * Unbind work as a pair: Bind subscribes to five view model events and places the video, and
 * Unbind reverses both, so at most one view model is attached at a time. Video events become
 * visual state changes on the dispatcher, and active take changes show or hide the info panel. The
 * comments text box is rebuilt from the take's comment; mouse enter starts commenting, and mouse
 * leave saves changed text and ends commenting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;

using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// The explorer preview control constists of a video player control and a tabbed control area with details on the 
    /// video session.  This view talks to the VM, which typically is shared with the larger video player control
    /// that consumes this view.
    /// </summary>
    [TemplateVisualState(GroupName = "VideoStates", Name = "VideoFailed")]
    [TemplateVisualState(GroupName = "VideoStates", Name = "VideoVisible")]
    [TemplateVisualState(GroupName = "VideoStates", Name = "VideoClosed")]
    [TemplateVisualState(GroupName = "VideoStates", Name = "VideoLoading")]
    public partial class ExplorerPreviewControl : UserControl
    {
        /// <summary>
        /// Always points at the text box most recently built by UpdateComments, because each
        /// rebuild replaces the previous one.
        /// </summary>
        private TextBox _commentsTextBox;
        /// <summary>
        /// The view model currently bound, or null; only Bind and Unbind change it.
        /// </summary>
        private IExplorerPreviewControlVM _vm;

        public ExplorerPreviewControl()
        {
            InitializeComponent();

            Loaded += HandleLoaded;
            
            MouseLeave += HandleMouseLeave;
            MouseEnter += HandleMouseEnter;

            // Nothing is bound yet here, so this builds a disabled text box; its purpose is that
            // _commentsTextBox is never null when the mouse handlers run.
            UpdateComments();

            DataContextChanged += HandleDataContextChanged;
            
            Unloaded += HandleUnloaded;

            // Binds now so that a DataContext already set before loading is used; HandleLoaded
            // binds again only if this left nothing bound.
            Bind(DataContext);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs args)
        {
            // Releasing the view model's events on unload means an unloaded control stays out of
            // the view model's event lists; HandleLoaded rebinds if the control is loaded again.
            Unbind(_vm);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While unloaded nothing is bound; HandleLoaded binds the current DataContext.
            if (_vm == null && !IsLoaded)
                return;

            // Throws if the old value is a different view model from the bound one, so the binding
            // stays paired with the DataContext.
            Unbind(e.OldValue);

            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            // Precondition: Unbind must run first, or this throws.
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            // A DataContext that is not an IExplorerPreviewControlVM leaves _vm null, and nothing
            // is subscribed.
            _vm = newValue as IExplorerPreviewControlVM;
            if (_vm != null)
            {
                _vm.ActiveTakeChanged += VMActiveTakeChanged;
                _vm.VideoOpened += VMVideoOpened;
                _vm.VideoFailedToOpen += VMVideoFailedToOpen;
                _vm.VideoClosed += VMVideoClosed;
                _vm.VideoLoading += VMVideoLoading;

                VideoEndPoint.Content = _vm.Video;
            }
        }

        private void Unbind(object oldValue)
        {
            // If both this and _vm are null, the check passes and the call only resets _vm to
            // null.
            var oldVM = oldValue as IExplorerPreviewControlVM;

            if (_vm != oldVM)
                throw new ArgumentException("vm argument is not same as already bound vm");

            if (_vm != null)
            {
                _vm.ActiveTakeChanged -= VMActiveTakeChanged;
                _vm.VideoOpened -= VMVideoOpened;
                _vm.VideoFailedToOpen -= VMVideoFailedToOpen;
                _vm.VideoClosed -= VMVideoClosed;
                _vm.VideoLoading -= VMVideoLoading;

                VideoEndPoint.Content = null;
            }

            _vm = null;
        }

        void VMVideoLoading()
        {
            // fired on the constructing thread, so marshal to the UI

            Dispatcher.BeginInvoke((Action)(() =>
                                                VisualStateManager.GoToState(this, "VideoLoading", true)));
        }

        void VMVideoClosed()
        {
            // fired on the constructing thread, so marshal to the UI

            Dispatcher.BeginInvoke((Action)(() =>
                                                VisualStateManager.GoToState(this, "VideoClosed", true)));
        }

        void VMVideoFailedToOpen()
        {
            // fired on the constructing thread, so marshal to the UI

            Dispatcher.BeginInvoke((Action)(() =>
                                                VisualStateManager.GoToState(this, "VideoFailed", true)));
        }

        void VMVideoOpened()
        {
            // fired on the constructing thread, so marshal to the UI

            Dispatcher.BeginInvoke((Action)(() =>
                                                VisualStateManager.GoToState(this, "VideoVisible", true)));
        }

        private void VMActiveTakeChanged()
        {
            // This reads _vm on the raising thread, and only the visibility changes are
            // marshalled.
            if (_vm != null && _vm.ActiveTake == null)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // hide the info panel and the error message
                        InfoStackPanel.Visibility = Visibility.Hidden;
                        // VideoEndPoint's visibility is left as it is here; only the other branch
                        // sets it.
                        VideoFailedToLoadBorder.Visibility = Visibility.Hidden;
                    }));
            }
            else
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // show the info panel off to the side
                        VideoEndPoint.Visibility = Visibility.Visible;
                        InfoStackPanel.Visibility = Visibility.Visible;
                        // Rebuilds the text box so it shows the new take's comment.
                        UpdateComments();
                    }));
            }
        }

        private void HandleMouseEnter(object sender, MouseEventArgs e)
        {
            if (_vm != null && _vm.ActiveTake != null)
            {
                UpdateComments();
                _commentsTextBox.Focus();
                // Puts the caret after the last character, for example at 12 for a 12-character
                // comment, so typing appends.
                _commentsTextBox.CaretIndex = _commentsTextBox.Text.Length;

                // Paired with SetCommentingState(false) in HandleMouseLeave.
                _vm.ActiveTake.SetCommentingState(true);
            }
        }

        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            if (_vm != null && _vm.ActiveTake != null)
            {
                // Saves before focus moves away, so the text is read while the box still holds the
                // user's edits.
                PushCommentsText();
                _commentsTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                _vm.ActiveTake.SetCommentingState(false);
            }
        }

        private void UpdateComments()
        {
            // Removes the previous text box, so the grid only ever holds one.
            CommentsTabGrid.Children.Clear();
            var commentsTextBox = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                TextWrapping = TextWrapping.Wrap,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(5),
                Foreground = System.Windows.Media.Brushes.Black
            };
            commentsTextBox.SetResourceReference (TextBox.BackgroundProperty, "DialogHeadingTextStyle");
            commentsTextBox.SetResourceReference(TextBox.StyleProperty, "CommentsTextBoxStyle");
            if (_vm != null)
            {
                if (_vm.ActiveTake != null)
                {
                    if (_vm.ActiveTake.Comment != null)
                        commentsTextBox.Text = _vm.ActiveTake.Comment;
                }
            }
            else
            {
                // The box is disabled only when no view model is bound; with a view model but no
                // active take, it stays enabled and empty.
                commentsTextBox.IsEnabled = false;
            }
            _commentsTextBox = commentsTextBox;
            CommentsTabGrid.Children.Add(commentsTextBox);
        }

        private void PushCommentsText()
        {
            if (_vm!=null)
            {
                if (_vm.ActiveTake != null)
                {
                    // Saves only when the text differs; for example, a comment "abc" left as "abc"
                    // makes no save call.
                    if (_vm.ActiveTake.Comment != _commentsTextBox.Text)
                    {
                        _vm.ActiveTake.Comment = _commentsTextBox.Text;
                        _vm.ActiveTake.SaveCommentsText();
                    }
                }
            }
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Bind throws if a view model is already bound, so it is called only when nothing is
            // bound.
            if (_vm == null)
                Bind(DataContext);
            UpdateComments();
        }
    }
}
