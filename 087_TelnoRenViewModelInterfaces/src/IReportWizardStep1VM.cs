namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Report wizard step 1 view model
    /// </summary>
    public interface IReportWizardStep1VM
    {
        /// <summary>
        /// Radio button 1 checked state
        /// </summary>
        bool RadioButton1Checked { get; set; }
        
        /// <summary>
        /// Radio button 2 checked state
        /// </summary>
        bool RadioButton2Checked { get; set; }

        /// <summary>
        /// Radio button 3 checked state
        /// </summary>
        bool RadioButton3Checked { get; set; }
    }
}
