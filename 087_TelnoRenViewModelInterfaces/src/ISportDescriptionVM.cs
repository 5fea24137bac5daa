using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Sport VM
    /// </summary>
    public interface ISportDescriptionVM
        : IReactiveObject, IDescriptionVM, IEquatable<ISportDescriptionVM>
    {
        /// <summary>
        /// Sport type
        /// </summary>
        SportEnum Sport { get; }

        /// <summary>
        /// Description data for Sport.
        /// </summary>
        SportDescription SportDescription { get; }

        /// <summary>
        /// Select this item
        /// </summary>
        ICommand SelectItemCommand { get; }

        /// <summary>
        /// Occurs to select this view
        /// </summary>
        event Action<ISportDescriptionVM> SelectItemRequested;

        /// <summary>
        /// Clears the handlers attached to SelectItemRequested, so a re-used item does not notify
        /// an old listener.
        /// </summary>
        void ResetSelectItemRequested();
    }
}
