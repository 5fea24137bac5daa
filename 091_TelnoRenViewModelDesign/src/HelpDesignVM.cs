using System.Reactive;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class HelpDesignVM : IHelpVM
{
    public HelpDesignVM ()
    {
        this.IsLearningCenterVisible = true;
    }
#pragma warning disable 162
    public const int VersionMajor      = 3;
    public const int VersionMinor      = 3;
    public const int VersionBuild      = 0;
    public const int VersionRevision   = 0;
#pragma warning restore 162

    public string ProductVersion
    {
        get
        {
            // Builds a Version from the four constants so that ToString(2) can format only the
            // major and minor parts.
            var version = new System.Version (HelpDesignVM.VersionMajor,
                                              HelpDesignVM.VersionMinor,
                                              HelpDesignVM.VersionBuild,
                                              HelpDesignVM.VersionRevision);

            // With 3, 3, 0, 0 this gives "3.3 build 0 rev 0"; build and revision are added
            // separately, not taken from the Version.
            return $"{version.ToString (2)} build {HelpDesignVM.VersionBuild} rev {HelpDesignVM.VersionRevision}";
        }
    }
    /// <summary>
    /// Converts the integer 100 with the current culture, giving "100".
    /// </summary>
    public string                                  DatabaseVersion => 100.ToString();
    public string                                  Copyright       => $"Copyright 2006 - {2014}";
    public ReactiveCommand<System.Windows.Window, Unit> RemoteSupportCommand { get; set; }
    public System.Windows.Input.ICommand           OpenHelpCenterCommand { get; set; }
    public System.Windows.Input.ICommand           OpenLearningCenterCommand { get; set; }
    public bool                                    IsLearningCenterVisible { get; }
    public void Dispose ()
    {
    }
}
