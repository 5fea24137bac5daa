namespace TelnoRen.ViewModel.Licensing
{
using System.ComponentModel;

/// <summary>
/// View model of the second licence dialog step: holds the licence file the user picked with Browse.
/// It only carries the path to whoever installs the licence; it reads, checks and decides nothing.
/// </summary>
public class LicenseDialogStep2VM : INotifyPropertyChanged
{
    private string userSelectedLicenseFile;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Full path of the licence file the user selected; a change is announced through PropertyChanged.
    /// </summary>
    public string UserSelectedLicenseFile
    {
        get { return this.userSelectedLicenseFile; }
        set
        {
            if (this.userSelectedLicenseFile == value)
            {
                return;
            }
            this.userSelectedLicenseFile = value;
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("UserSelectedLicenseFile"));
            }
        }
    }
}
}
