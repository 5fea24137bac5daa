/*
 * Wraps a non-null Club so its name and type can be bound as read-only view-model properties.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.General
{
    public class ClubVM : ViewModelBase, IClubVM
    {
        public ClubVM(Club club)
        {
            Club = club ?? throw new ArgumentNullException(nameof(club));
        }

        public Club Club { get; }

        public string Name => Club.Name;
        public ClubType Type => Club.Type;
    }
}
