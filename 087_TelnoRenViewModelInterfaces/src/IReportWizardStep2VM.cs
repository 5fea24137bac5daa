namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Report wizard step 2 view model
    /// </summary>
    public interface IReportWizardStep2VM
    {
        /// <summary>
        /// Radio button 1 checked state
        /// </summary>
        bool RadioButton1Checked { get; set; }
        
        /// <summary>
        /// Radio button 2 checked state
        /// </summary>
        bool RadioButton2Checked { get; set; }
    }
}
