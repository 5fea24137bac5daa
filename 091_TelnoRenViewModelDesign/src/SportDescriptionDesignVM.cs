/*
 * Wraps one SportDescription for design views and reads Description and Sport straight from it.
 * The selection command is null and the selection event is never raised. Equality compares the
 * wrapped SportDescription values.
 */
using System;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.DomainModel.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed partial class SportDescriptionDesignVM : ReactiveObject, ISportDescriptionVM
{
    public SportDescriptionDesignVM(SportDescription sportDescription)
    {
        SportDescription = sportDescription;
    }

    public string Description => SportDescription.Description;

    public SportEnum Sport => SportDescription.Sport;

    public SportDescription SportDescription { get; }

    public ICommand SelectItemCommand => null;

    public event Action<ISportDescriptionVM> SelectItemRequested;

    /// <summary>
    /// Does nothing, because this class keeps no selection state to reset.
    /// </summary>
    public void ResetSelectItemRequested()
    {
    }

    /// <summary>
    /// Two sport descriptions are equal when they wrap the same SportDescription.
    /// </summary>
    public bool Equals(ISportDescriptionVM other) => other is not null && (ReferenceEquals(this, other) || Equals(SportDescription, other.SportDescription));
}
