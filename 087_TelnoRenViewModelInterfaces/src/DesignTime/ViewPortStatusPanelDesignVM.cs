/*
 * Gives the designer a status panel in playback mode with sample info, golfer and club texts;
 * Clubs, SelectedClub and CloseSwingCommand stay null and ClubsMenuChecked stays false.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;

using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class ViewPortStatusPanelDesignVM : IViewPortStatusPanelVM
    {
        public ViewPortStatusPanelDesignVM()
        {
            StatusVisible = true;
            InfoText = "Info Text";
            GolferName = "Ola Nordmann";
            ClubName = "Test Club";
            IsInPlaybackMode = true;
        }

        public bool StatusVisible { get; set; }
        public string InfoText { get; set; }
        /// <summary>
        /// No club list is built, so a control bound to it gets no entries at design time.
        /// </summary>
        public ObservableCollection<ITreeViewItemVM> Clubs { get; set; }
        public bool ClubsMenuChecked { get; set; }
        public IClub SelectedClub { get; set; }
        public string GolferName { get; set; }
        public string ClubName { get; set; }
        public ICommand CloseSwingCommand { get; private set; }
        public bool IsInPlaybackMode { get; set; }
    }
}
