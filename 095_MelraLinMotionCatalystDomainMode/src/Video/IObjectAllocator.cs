/*
 * Creates a disposable object from a parameter; covariant in the result and contravariant in the
 * parameter.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Video;

public interface IObjectAllocator<out TObject, in TObjectParameter>
    where TObject : IDisposable
{
    public TObject Alloc(TObjectParameter objectParameter);
}
