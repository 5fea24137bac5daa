/*
 * Adds two always-null commands to the inherited OAuth login and profile sample.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    public class YouTubeSettingsDesignVM : OAuthLoginAndProfileInfoDesignVM
    {
        public ICommand CheckIfUserCancelledCommand => null;
        public ICommand CancelCommand => null;
    }
}
