/*
 * Supplies the About screen's version strings and lets the view ask to close it through an event.
 */
using System;
using TelnoRen.Installation.Info;
using TelnoRen.DALRETIX;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu
{
    public class AboutVM : ViewModelBase, IAboutVM
    {
        public event Action RequestExitAboutScreen;

        public string ProductVersion
        {
            get
            {
                string retVal = ProductInformation.FormattedVersion;
                return retVal;
            }
        }

        public string DatabaseVersion
        {
            get
            {
                // A fixed constant converted to text, not read from any database.
                return 27.ToString();
            }
        }

        public void ExitAboutScreen()
        {
            // Raised only when a handler is attached; with none, the call does nothing.
            if (RequestExitAboutScreen != null)
            {
                RequestExitAboutScreen();
            }
        }
    }
}
