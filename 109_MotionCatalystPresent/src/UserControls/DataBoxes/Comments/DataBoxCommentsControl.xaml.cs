namespace MotionCatalyst.Present.UserControls.DataBoxes.Comments
{
    using System.Runtime.Serialization.Json;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// DataBoxControlComments
    /// </summary>
    public sealed partial class DataBoxCommentsControl : UserControl
    {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxCommentsControl()
        {
            // InitializeComponent sets CommentsTextBox. The box is single-line unless
            // AcceptsReturn is set elsewhere.
            this.InitializeComponent();
        }
    }
}
