namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class DataboxWarningsStack
    {
        /// <summary>
        /// Code-behind only loads the XAML; the warnings stack layout is declared there.
        /// </summary>
        public DataboxWarningsStack()
        {
            InitializeComponent();
        }
    }
}
