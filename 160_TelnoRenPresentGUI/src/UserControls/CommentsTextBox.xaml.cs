using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for CommentsTextBox.xaml
    /// </summary>
    public partial class CommentsTextBox : UserControl
    {
        /// <summary>
        /// Hosts a single TextBox named CommentBox; all layout and behaviour come from the XAML.
        /// </summary>
        public CommentsTextBox()
        {
            InitializeComponent();
        }

    }
}
