using System.Windows.Input;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time drop slot that always holds a freshly made design take and ignores every drag
    /// and drop call.
    /// </summary>
    public sealed class TakeDropDesignVM : ITakeDropVM
    {
        #region ITakeDropVM

        /// <summary>
        /// The take.
        /// </summary>
        public ITakeVM Take { get; set; }

        /// <summary>
        /// The close take command.
        /// </summary>
        public ICommand CloseTakeCommand => null;

        #endregion ITakeDropVM

        #region IDropTargetEx

        /// <summary>
        /// Shows the close take button.
        /// </summary>
        /// <value>Whether to show the close take button.</value>
        public bool ShowCloseTakeButton => true;

        #endregion IDropTargetEx

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public TakeDropDesignVM()
        {
            // Each slot builds its own TakeDesignVM, so each may show a different random
            // thumbnail.
            Take = new TakeDesignVM();
        }

        #endregion Constructors

        #region IDragSource

        /// <summary>
        /// Called from the <see cref="T:TelnoRen.Model.Interfaces.Interaction.DragDrop.DragStarted" /> event handler.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public void DragStarted(IDragInfo dragInfo)
        {
        }

        /// <summary>
        /// Called from the <see cref="T:TelnoRen.Model.Interfaces.Interaction.DragDrop.DragCompleted" /> event handler.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public void DragStopped(IDragInfo dragInfo)
        {
        }

        /// <summary>
        /// Explicit implementation, so the property is reachable only through an ITakeDropVM
        /// reference and never from XAML bound to the class.
        /// </summary>
        bool ITakeDropVM.ShowDropZoneIndication { get; set; }

        #endregion IDragSource

        #region IDropTarget

        /// <summary>
        /// Called from the <see cref="E:TelnoRen.Model.Interfaces.Interaction.DragDrop.DragOver" /> event handler.
        /// </summary>
        /// <param name="dropInfo">The drop info.</param>
        public void DragOver(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Called from the <see cref="E:TelnoRen.Model.Interfaces.Interaction.DragDrop.Drop" /> event handler.
        /// </summary>
        /// <param name="dropInfo">The drop info.</param>
        public void Drop(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Called from the <see cref="E:TelnoRen.Model.Interfaces.Interaction.DragDrop.StartDrag" /> event handler.
        /// </summary>
        /// <param name="dragInfo">The drag info.</param>
        public void StartDrag(IDragInfo dragInfo)
        {
        }

        #endregion
    }
}
