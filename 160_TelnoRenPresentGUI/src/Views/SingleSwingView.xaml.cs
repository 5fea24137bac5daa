/*
 * Code-behind for a view that keeps four toggle buttons, for single, dual, triple and quadruple
 * layouts, in sync with the layout of its video control. Each button click goes through the
 * CurrentView setter. The setter unchecks all four buttons, checks the one matching the new
 * layout, and then passes the layout to the video control. The view starts in single layout. Video
 * window registration is forwarded straight to the video control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.GUI.UserControls;

namespace TelnoRen.Present.GUI.Views
{
    /// <summary>
    /// Interaction logic for SingleSwingView.xaml
    /// </summary>
    public partial class SingleSwingView
    {
        public SingleSwingView()
            : base()
        {
            InitializeComponent();
            // All four buttons share one handler, which tells them apart by sender.
            ViewportControl.SingleViewButton.Click += viewButton_Click;
            ViewportControl.DualViewButton.Click += viewButton_Click;
            ViewportControl.TripleViewButton.Click += viewButton_Click;
            ViewportControl.QuadViewButton.Click += viewButton_Click;
            // Setting the layout through the property also checks the single-layout button at
            // startup.
            CurrentView = View.Single;
        }

        /// <summary>
        /// Reads the layout from the video control, so it reports what the video control actually
        /// holds. A value outside the four cases leaves every button unchecked but is still passed
        /// on.
        /// </summary>
        public View CurrentView
        {
            get { return Video.CurrentView; }
            set
            {
                //Switch off all buttons first
                ViewportControl.SingleViewButton.IsChecked = false;
                ViewportControl.DualViewButton.IsChecked = false;
                ViewportControl.TripleViewButton.IsChecked = false;
                ViewportControl.QuadViewButton.IsChecked = false;
                //Activate correct button
                switch (value)
                {
                    case View.Single:
                        ViewportControl.SingleViewButton.IsChecked = true;
                        break;
                    case View.Dual:
                        ViewportControl.DualViewButton.IsChecked = true;
                        break;
                    case View.Triple:
                        ViewportControl.TripleViewButton.IsChecked = true;
                        break;
                    case View.Quadruple:
                        ViewportControl.QuadViewButton.IsChecked = true;
                        break;
                }
                Video.CurrentView = value;
            }
        }

        /// <summary>
        /// Going through the setter re-checks the clicked button even if clicking an already
        /// checked toggle had unchecked it, so exactly one of the four stays checked.
        /// </summary>
        private void viewButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(ViewportControl.SingleViewButton))
            {
                CurrentView = View.Single;
            }
            else if (sender.Equals(ViewportControl.DualViewButton))
            {
                CurrentView = View.Dual;
            }
            else if (sender.Equals(ViewportControl.TripleViewButton))
            {
                CurrentView = View.Triple;
            }
            else if (sender.Equals(ViewportControl.QuadViewButton))
            {
                CurrentView = View.Quadruple;
            }
        }

		public void SetVideoWindows ( Dictionary < string, FrameworkElement > x ) {
		    Video.SetVideoWindows ( x );
		}
		
		public void ClearVideoWindows () {
		    Video.ClearVideoWindows ();
		}
    }
}
