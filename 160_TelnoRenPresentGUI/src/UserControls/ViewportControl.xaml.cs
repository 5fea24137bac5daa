/*
 * Sets the checked and enabled state of the single, dual, triple and quad viewport buttons from a
 * video count. In capture mode the count is the number of enabled video sources, and the largest
 * layout that fits is checked. In playback mode the count comes from the take's video list, or
 * from the enabled sources when no take is given, and the single view is always the checked one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class ViewportControl
    {
        public ViewportControl()
        {
            InitializeComponent();
            RatingControl.DisableRating();
        }

        public void CaptureEnableDisableViewportButtons()
        {
            // default all buttons to no check
            this.SingleViewButton.IsChecked = false;
            this.DualViewButton.IsChecked = false;
            this.TripleViewButton.IsChecked = false;
            this.QuadViewButton.IsChecked = false;

            // Counts 1 to 4 enable every button up to that count and check the highest. For
            // example, 3 sources enable single, dual and triple, disable quad and check triple.
            // Any other count returns with all buttons unchecked and their enabled state left as
            // it was.
            switch (SettingsModel.Instance.Hardware.EnabledVideoSources.Count)
            {
                case 1:
                    this.SingleViewButton.IsChecked = true;
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = false;
                    this.TripleViewButton.IsEnabled = false;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 2:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.DualViewButton.IsChecked = true;
                    this.TripleViewButton.IsEnabled = false;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 3:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.TripleViewButton.IsEnabled = true;
                    this.TripleViewButton.IsChecked = true;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 4:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.TripleViewButton.IsEnabled = true;
                    this.QuadViewButton.IsEnabled = true;
                    this.QuadViewButton.IsChecked = true;
                    break;
                default:
                    return;
            }
        }

        public void PlaybackEnableDisableViewportButtons(ITake take)
        {
            // default all buttons to no enabled
            this.SingleViewButton.IsEnabled = false;
            this.DualViewButton.IsEnabled = false;
            this.TripleViewButton.IsEnabled = false;
            this.QuadViewButton.IsEnabled = false;
            // SingleViewButton is not unchecked here because it is checked unconditionally after
            // the switch.
            this.DualViewButton.IsChecked = false;
            this.TripleViewButton.IsChecked = false;
            this.QuadViewButton.IsChecked = false;

            // A take with 2 videos enables single and dual only, whatever the hardware settings;
            // with no take, the enabled sources decide.
            switch (take != null ? take.Data.Video.Count : SettingsModel.Instance.Hardware.EnabledVideoSources.Count)
            {
                case 1:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = false;
                    this.TripleViewButton.IsEnabled = false;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 2:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.TripleViewButton.IsEnabled = false;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 3:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.TripleViewButton.IsEnabled = true;
                    this.QuadViewButton.IsEnabled = false;
                    break;
                case 4:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = true;
                    this.TripleViewButton.IsEnabled = true;
                    this.QuadViewButton.IsEnabled = true;
                    break;
                // Zero or more than four videos still leave single view usable, unlike the capture
                // method, which returns without enabling anything.
                default:
                    this.SingleViewButton.IsEnabled = true;
                    this.DualViewButton.IsEnabled = false;
                    this.TripleViewButton.IsEnabled = false;
                    this.QuadViewButton.IsEnabled = false;
                    break;
            }
            // Playback always restarts in single view, so the checked state is reset after the
            // switch regardless of the count.
            this.SingleViewButton.IsChecked = true;
            this.DualViewButton.IsChecked = false;
            this.TripleViewButton.IsChecked = false;
            this.QuadViewButton.IsChecked = false;
        }
    }
}
