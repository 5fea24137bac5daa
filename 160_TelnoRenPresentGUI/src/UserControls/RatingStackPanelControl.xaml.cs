/*
 * Handles a three-star rating made of checkable buttons. A click fills the stars cumulatively up
 * to the one clicked and raises RatingChanged with One, Two or Three. Click handlers are attached
 * only once Loaded fires. ShowRating draws a take's stored rating without raising the event.
 * DisableRating, EnableRating and ResetRatingButtons change enabled and checked state for all
 * three stars together.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for RatingStackPanelControl.xaml
    /// </summary>
    public partial class RatingStackPanelControl
    {
        /// <summary>
        /// Subscribers receive the rating chosen by the click, not the previous one.
        /// </summary>
        public delegate void RatingControlChanged(RatingEnum rating);
        public event RatingControlChanged RatingChanged;

        public RatingStackPanelControl()
        {
            InitializeComponent();
            // The star Click handlers are wired up in the Loaded handler below.
            Loaded += RatingStackPanelControl_Loaded;
        }

        private void RatingStackPanelControl_Loaded(object sender, RoutedEventArgs e)
        {
            OneStar.Click += Rating_Changed;
            TwoStars.Click += Rating_Changed;
            ThreeStars.Click += Rating_Changed;
        }

        /// <summary>
        /// Disable all rating controls.
        /// </summary>
        public void DisableRating()
        {
            OneStar.IsEnabled = false;
            TwoStars.IsEnabled = false;
            ThreeStars.IsEnabled = false;
        }

        /// <summary>
        /// Enable all rating controls.
        /// </summary>
        public void EnableRating()
        {
            OneStar.IsEnabled = true;
            TwoStars.IsEnabled = true;
            ThreeStars.IsEnabled = true;
        }

        /// <summary>
        /// One handler serves all three stars, and sender picks the branch. A checkable button
        /// flips its own state before Click arrives, so each branch forces the final pattern. For
        /// example, with three stars lit, clicking OneStar unchecks it, and this branch checks it
        /// again and clears Two and Three.
        /// </summary>
        private void Rating_Changed(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(OneStar))
            {
                if (!OneStar.IsChecked.GetValueOrDefault())
                    OneStar.IsChecked = true;
                if (TwoStars.IsChecked.GetValueOrDefault())
                    TwoStars.IsChecked = false;
                // OneStar was forced on just above, so this condition holds and ThreeStars is
                // always cleared in this branch.
                if (OneStar.IsChecked.GetValueOrDefault())
                    ThreeStars.IsChecked = false;
                // With no subscribers, the stars still update but nothing is raised.
                if (RatingChanged != null)
                    RatingChanged(RatingEnum.One);
            }
            else if (sender.Equals(TwoStars))
            {
                // Two stars means One and Two are checked and Three is cleared.
                if (!OneStar.IsChecked.GetValueOrDefault())
                    OneStar.IsChecked = true;
                if (!TwoStars.IsChecked.GetValueOrDefault())
                    TwoStars.IsChecked = true;
                if (OneStar.IsChecked.GetValueOrDefault())
                    ThreeStars.IsChecked = false;
                if (RatingChanged != null)
                    RatingChanged(RatingEnum.Two);
            }
            else if (sender.Equals(ThreeStars))
            {
                // Three stars checks every button, whatever was clicked off by the toggle.
                if (!OneStar.IsChecked.GetValueOrDefault())
                    OneStar.IsChecked = true;
                if (!TwoStars.IsChecked.GetValueOrDefault())
                    TwoStars.IsChecked = true;
                if (!ThreeStars.IsChecked.GetValueOrDefault())
                    ThreeStars.IsChecked = true;
                if (RatingChanged != null)
                    RatingChanged(RatingEnum.Three);
            }
        }

        /// <summary>
        /// Sets IsChecked directly, so no Click and no RatingChanged is raised. One and Two clear
        /// the higher stars. Any value other than One, Two or Three clears all stars.
        /// </summary>
        public void ShowRating(ITake take)
        {
            if (take.Rating == RatingEnum.One)
            {
                OneStar.IsChecked = true;
                TwoStars.IsChecked = false;
                ThreeStars.IsChecked = false;
            }
            else if (take.Rating == RatingEnum.Two)
            {
                OneStar.IsChecked = true;
                TwoStars.IsChecked = true;
                ThreeStars.IsChecked = false;
            }
            else if (take.Rating == RatingEnum.Three)
            {
                OneStar.IsChecked = true;
                TwoStars.IsChecked = true;
                ThreeStars.IsChecked = true;
            }
            else
            {
                OneStar.IsChecked = false;
                TwoStars.IsChecked = false;
                ThreeStars.IsChecked = false;
            }
        }

        /// <summary>
        /// Unlike ShowRating, this also re-enables the stars and undoes DisableRating.
        /// </summary>
        public void ResetRatingButtons()
        {
            OneStar.IsChecked = false;
            TwoStars.IsChecked = false;
            ThreeStars.IsChecked = false;
            OneStar.IsEnabled = true;
            TwoStars.IsEnabled = true;
            ThreeStars.IsEnabled = true;
        }
    }
}
