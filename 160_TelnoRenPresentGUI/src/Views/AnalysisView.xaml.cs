/*
 * Code-behind for the analysis view, which shows a stack of recorded takes that can be deleted,
 * hidden or dragged out. Bind must run first: it creates the interaction controller, hands it to
 * the stack control and keeps the main window for dialogs and for the stack control's parent.
 * Dragging is gated by a flag that is turned off while a menu panel is visible and back on after a
 * menu action or when the panel hides. A drag starts through the controller once the mouse, with
 * the left button held, has moved past the system drag distance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Input;


using TelnoRen;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Logic;
using TelnoRen.Model.Data;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.Notification;

using TelnoRen.Video;
using TelnoRen.Video.Interfaces;
using TelnoRen.Present.Interfaces;
using TelnoRen.Present.GUI.Controllers;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.Resources;
using TelnoRen.DALRETIX.Tool.Interfaces;

namespace TelnoRen.Present.GUI.Views
{
    public partial class AnalysisView : IExplicitLoadUnload
    {
        /// <summary>
        /// Stays false until the view has loaded, so no drag can start before the view is ready.
        /// </summary>
        private bool dragAllowed = false;

        AutoSwingCapture m_autoSwing;

        /// <summary>
        /// Set when the left button goes down; the mouse-move handler measures the drag distance
        /// from it.
        /// </summary>
        Point startPosition;
        Point position;

        AdornerLayer layer;
        bool isDragging = false;
        
        /// <summary>
        /// Set in Bind; it becomes the stack control's parent on Loaded and is the owner of the
        /// delete confirmation dialog.
        /// </summary>
        TelnoRenMainGui gui;

        public AnalysisView()
            : base()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AnalysisView_Loaded);
        }

        private AnalysisViewInteractionController interaction = null;

        public AnalysisViewInteractionController InteractionController
        {
            get { return interaction; }
        }


        public AnalysisViewInteractionController Interaction
        {
            get; set;
        }

        #region Implementation of IExplicitLoadUnload
  

        public void ExplicitLoad()
        {
            interaction.ExplicitLoad();
        }

        public void ExplicitUnload()
        {
            interaction.ExplicitUnload();
        }

        #endregion

        #region On Loaded

        /// <summary>
        /// Relies on Bind having run, otherwise the stack control's parent is set to null.
        /// </summary>
        private void AnalysisView_Loaded(object sender, RoutedEventArgs e)
        {
            dragAllowed = true;
            StateModel.Instance.Workspace.SystemState = SystemStateEnum.Main;   //by default the AnalysisView will be active

            StackUserControl.Parent = this.gui;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The controller must exist before it is passed to the stack control, hence this order.
        /// </summary>
        public void Bind(TelnoRenMainGui gui)
        {
            //Set the interaction and bind everything to the controller
            interaction = new AnalysisViewInteractionController(gui, this);
            StackUserControl.Bind(interaction);
            this.gui = gui;
        }

        #endregion

        #region Event Handlers

        

        /// <summary>
        /// The take comes from the clicked button's data context. On Yes, the take is closed in the
        /// workspace before its database record is deleted, and then it is removed from the
        /// on-screen stack.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Take take = (sender as Button).DataContext as Take;

            MessageBoxResult result = MessageDialog.ShowQuestionDialog(gui, "Delete recording", "Are you sure you want to permanently delete this recording?\n\nDeleted items can not be restored.", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                StateModel.Instance.Workspace.CloseTake(take);
                DataModel.Instance.Persistence.Database.Repository.DeleteTake(take);
                interaction.RemoveItemFromStack(take);
                // Re-enables dragging, which the open menu had turned off.
                dragAllowed = true;
            }
        }

        /// <summary>
        /// Only removes the take from the stack; the database record is kept.
        /// </summary>
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            Take take = (sender as Button).DataContext as Take;
            interaction.RemoveItemFromStack(take);
            dragAllowed = true;
        }

        #region Drag and Drop Events


        private void VideoGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Both this and the start point are taken relative to the window root, so the deltas
            // compare like with like.
            position = e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed && dragAllowed)
            {
                // For example, a press at (100,100) and a move to (100,112) starts a drag when 12
                // exceeds the vertical minimum drag distance, even with no horizontal movement.
                if (Math.Abs(position.X - startPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - startPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    interaction.StartDragInProcAdorner(e, sender as UIElement);
                }
            }
        }
        

        private void VideoGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPosition = e.GetPosition(null);
        }

        #endregion Drag and Drop Events

        #region Menu Selection Handling

        /// <summary>
        /// Disables dragging while the menu panel is shown so that presses inside it do not start a
        /// drag.
        /// </summary>
        private void MenuStackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StackPanel menuStackPanel = sender as StackPanel;
            if(menuStackPanel.Visibility == Visibility.Visible)
            {
                dragAllowed = false;
            }
            else
            {
                dragAllowed = true;
            }
        }

        #endregion Menu Selection Handling

        #endregion Event Handlers

    }


}
