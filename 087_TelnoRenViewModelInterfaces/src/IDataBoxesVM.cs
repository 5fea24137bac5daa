/*
 * Declares six named data box slots, four prefixed A and two prefixed B, plus a Get lookup that
 * returns a slot for a given ViewPort and int index.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxesVM
        : IReactiveObject
        , IDisposable
    {
        IDataBoxSlotVM DataBoxA1 { get; }

        IDataBoxSlotVM DataBoxA2 { get; }

        IDataBoxSlotVM DataBoxA3 { get; }

        IDataBoxSlotVM DataBoxA4 { get; }

        IDataBoxSlotVM DataBoxB1 { get; }

        IDataBoxSlotVM DataBoxB2 { get; }

        IDataBoxSlotVM Get(ViewPort viewPort, int index);
    }
}
