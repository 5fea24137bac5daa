/*
 * A per-take subscription: Register takes a take id and two callbacks, one for take updates and
 * one for open viewport changes, and returns an IDisposable.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ITakeNotifications
    {
        IDisposable Register(
            int takeId,
            Action<Take> onTakeUpdated,
            Action<ViewPort[]> onOpenViewPortsChanged);
    }
}
