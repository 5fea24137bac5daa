/*
 * Copies what the user types in the facility form into a private Facility entity, one property per
 * text box. The constructor defers hooking the handlers until the Loaded event, and each handler
 * then writes its box's current text into the matching property when that box loses focus. Values
 * are therefore captured on focus loss, not on every keystroke, so a box still being edited has
 * not yet reached the entity.
 */
using System.Windows;
using TelnoRen.Model.Persistence.DB.Entities;

namespace TelnoRen.Present.GUI.Views
{
    /// <summary>
    /// Interaction logic for FacilityControl.xaml
    /// </summary>
    public partial class FacilityControl  
    {

        /// <summary>
        /// Created together with the control and filled one property at a time by the focus
        /// handlers below.
        /// </summary>
        private Facility facility=new Facility();
        public FacilityControl()
        {
            InitializeComponent();
            Loaded += FacilityControl_Loaded;
        }

        /// <summary>
        /// If the control is loaded more than once, each load attaches another copy of every
        /// handler.
        /// </summary>
        void FacilityControl_Loaded(object sender, RoutedEventArgs e)
        {
            FacilityOwnerTextBox.LostFocus += FacilityOwnerTextBox_LostFocus;
            Address1TextBox.LostFocus += Address1TextBox_LostFocus;
            Address2TextBox.LostFocus += Address2TextBox_LostFocus;
            Address3TextBox.LostFocus += Address3TextBox_LostFocus;
            PhoneTextBox.LostFocus += PhoneTextBox_LostFocus;
            EmailTextBox.LostFocus += EmailTextBox_LostFocus;
            FaxTextBox.LostFocus += FaxTextBox_LostFocus;
            WebSiteTextBox.LostFocus += WebSiteTextBox_LostFocus;
        }


        void Address1TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Overwrites the property on every focus loss, so clearing the box sets Address1 to an
            // empty string.
            facility.Address1 = Address1TextBox.Text;
        }
        
        private void Address2TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Address2 = Address2TextBox.Text;
        }

        private void Address3TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Address3 = Address3TextBox.Text;
        }

        void FacilityOwnerTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.FacilityOwnerName = FacilityOwnerTextBox.Text;
        }

        void PhoneTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Phone = PhoneTextBox.Text;
        }

        void EmailTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Email = EmailTextBox.Text;
        }

        void FaxTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Fax = FaxTextBox.Text;
        }

        void WebSiteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            facility.Website = WebSiteTextBox.Text;
        }

    }
}
