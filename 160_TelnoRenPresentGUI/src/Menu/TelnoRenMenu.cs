/*
 * Builds the main menu's one-active-at-a-time selection. The constructor wires the exit button to
 * close the parent window, wraps four buttons from the parent's MenuView in MenuElement objects,
 * and subscribes to each element's ActiveChanged event. Whenever an element reports becoming
 * active, the handler deactivates every other element. The parent's MenuView and its buttons must
 * already exist when this constructor runs, because they are read immediately.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace TelnoRen.Present.GUI.Menu
{
    public class TelnoRenMenu : UserControl
    {
        #region Private members

        /// <summary>My Parent user control</summary>
        private readonly TelnoRenMainGui parent;
        public List<MenuElement> MenuElements
        {
            get { return menuElements; }
            set { menuElements = value; }
        }
        private List<MenuElement> menuElements = new List<MenuElement>();
        #endregion
        #region Constructor
        /// <summary>Class Constructor</summary>
        /// <param name="parent">User control's parent</param>
        public TelnoRenMenu(TelnoRenMainGui parent)
        {
            this.parent = parent;
            this.parent.MenuView.ExitButton.Click += new RoutedEventHandler(ExitButton_Click);

            SetupMenu();
        }
        #endregion
        #region Private methods
        #region SetupMenu
        /// <summary>Setup the menu items</summary>
        private void SetupMenu()
        {
            MenuElement analyzeElement = new MenuElement(null, parent.MenuView.SwingAnalysisButton, "Swing Analysis");
            MenuElement settingsElement = new MenuElement(null, parent.MenuView.SetupButton, "Setup");
            MenuElement administrationElement = new MenuElement(null, parent.MenuView.AboutButton, "User administration");
            // The exit button both closes the parent through ExitButton_Click and takes part in
            // the menu's active-state handling as this element.
            MenuElement exitElement = new MenuElement(null, parent.MenuView.ExitButton, "Exit");

            menuElements.Add(analyzeElement);
            menuElements.Add(settingsElement);
            menuElements.Add(administrationElement);
            menuElements.Add(exitElement);

            foreach (MenuElement element in menuElements)
            {
                element.ActiveChanged += element_ActiveChanged;
            }
        }
        #endregion

        #region element_ActiveChanged
        /// <summary>
        /// Only activations are acted on; an element reporting that it became inactive changes
        /// nothing. Example: if Setup turns active while Swing Analysis is active, the loop sets
        /// Swing Analysis, User administration and Exit to inactive and leaves Setup alone.
        /// </summary>
        void element_ActiveChanged(MenuElement menuElement, bool active)
        {
            foreach (MenuElement element in menuElements)
            {
                if (active && element != menuElement)
                    element.Active = false;
            }
        }
        #endregion

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            parent.Close();
        }

        #endregion
    }
}
