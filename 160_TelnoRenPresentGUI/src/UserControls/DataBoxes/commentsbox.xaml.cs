/*
 * Provides a data box that shows and edits the comment of the take playing in viewport A or B.
 * Entering with the mouse puts the box into the interacting state, rebuilds the text box from the
 * model and focuses it. Leaving writes the text back to the take, saves through the active
 * instructor, and moves focus away. The text box is rebuilt from scratch in the constructor, on
 * Loaded and on each mouse enter. Text is only saved on mouse leave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TelnoRen.Model.State;


namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for CommentsBox.xaml
    /// </summary>
    public partial class CommentsBox : BaseDataBox
    {
        /// <summary>
        /// Points at the most recently built text box; each rebuild replaces it, so it must be read
        /// before the next UpdateCommentsTextBox call.
        /// </summary>
        TextBox _commentsTextBox;

        public CommentsBox()
        {
            InitializeComponent();
            this.DataBoxType = DataBoxType.Comments;
            Loaded += CommentsBox_Loaded;
            // The box is built here and again on Loaded, so it exists before layout and is
            // refreshed once the control is in the tree.
            UpdateCommentsTextBox();
            MouseLeave += CommentsBox_MouseLeave;
            MouseEnter += CommentsBox_MouseEnter;
        }

        /// <summary>
        /// Reloading here shows any comment changed elsewhere; the caret is put after the last
        /// character so typing appends to the text.
        /// </summary>
        void CommentsBox_MouseEnter(object sender, MouseEventArgs e)
        {
            StateModel.Instance.Interaction.State = InteractionStateEnum.Interacting;
            UpdateCommentsTextBox();
            _commentsTextBox.Focus();
            _commentsTextBox.CaretIndex = _commentsTextBox.Text.Length;
        }

        /// <summary>
        /// The text is pushed before focus moves away, so the edit is stored even when the
        /// interaction state returns to normal.
        /// </summary>
        void CommentsBox_MouseLeave(object sender, MouseEventArgs e)
        {
            StateModel.Instance.Interaction.State = InteractionStateEnum.Normal;

            this.PushCommentsText();
            // Focus moves left in single view mode and to the next element otherwise.
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.Single)
            {
                _commentsTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
            else
            {
                _commentsTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        public override Grid ContentPage
        {
            get { return ContentGrid; }
        }

        /// <summary>
        /// Clears the grid and adds a fresh, empty text box, then fills it from the take of this
        /// box's viewport. With no take, or a viewport other than A or B, the box stays empty.
        /// </summary>
        private void UpdateCommentsTextBox()
        {
            ContentGrid.Children.Clear();
            TextBox tb = new TextBox()
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                TextWrapping = TextWrapping.Wrap,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(5),
                Foreground = Brushes.Black
            };

            tb.SetResourceReference(TextBox.BackgroundProperty, "DialogHeadingText");
			tb.SetResourceReference(TextBox.StyleProperty, "CommentsTextBox");                

            if (ViewPort == ViewPort.A)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    tb.Text = StateModel.Instance.Workspace.ActivePlaybackTakeA.Comment;
                }
            }
            else if (ViewPort == ViewPort.B)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                {
                    tb.Text = StateModel.Instance.Workspace.ActivePlaybackTakeB.Comment;
                }
            }

            _commentsTextBox = tb;
            ContentGrid.Children.Add(tb);
        }

        /// <summary>
        /// Copies the text box text into the current viewport's take comment and saves through the
        /// active instructor. Nothing is written when that viewport has no take.
        /// </summary>
        private void PushCommentsText()
        {
            if (ViewPort == ViewPort.A)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    StateModel.Instance.Workspace.ActivePlaybackTakeA.Comment = _commentsTextBox.Text;
                    StateModel.Instance.Workspace.ActiveInstructor.SaveAndFlush();    //update db       
                }
            }
            else if (ViewPort == ViewPort.B)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                {
                    StateModel.Instance.Workspace.ActivePlaybackTakeB.Comment = _commentsTextBox.Text;
                    StateModel.Instance.Workspace.ActiveInstructor.SaveAndFlush();    //update db                                            
                }
            }
        }

        public override Grid InfoPage
        {
            get { return InfoGrid; }
        }

        /// <summary>
        /// Comments are free text, so any content counts as valid.
        /// </summary>
        protected override bool IsDataOK()
        {
            return true;
        }


        void CommentsBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateCommentsTextBox();
        }

        public override void Reset()
        {
        }

        public override void PlaybackPositionChanged(TimeSpan time)
        {

        }

        public override void PreparePlayback()
        {

        }
    }
}
