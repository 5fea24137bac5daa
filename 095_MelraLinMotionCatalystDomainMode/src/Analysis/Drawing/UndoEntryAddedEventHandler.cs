/*
 * Callback signature passing an owner, a name and an undo Action.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing
{
    public delegate void UndoEntryAddedEventHandler(
        object owner,
        string name,
        Action undoAction);
}
