/*
 * Keeps an observable list of take ids that callers can add to, remove from or clear. Each call
 * runs inside a single SourceList.Edit batch, so StackTakes subscribers receive one change set per
 * call.
 */
using System.Collections.Generic;
using DynamicData;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.State;

public sealed class StackModel : IStackModel
{
    #region private fields

    private readonly SourceList<int> _stackTakes = new();
    private bool _isDisposed;

    #endregion

    #region IStackModel implementation

    /// <summary>
    /// Exposed as IObservableList, so outside code can observe the list but cannot edit it.
    /// </summary>
    public IObservableList<int> StackTakes => _stackTakes;

    public void Add(IEnumerable<int> takeIds)
    {
        _stackTakes.Edit(l => l.InsertIfNotExists(takeIds));
    }

    public void Add(int takeId)
    {
        _stackTakes.Edit(l => l.InsertIfNotExists(new[] { takeId }));
    }

    public void Remove(IEnumerable<int> takeIds)
    {
        _stackTakes.Edit(l => l.RemoveIfExists(takeIds));
    }

    public void Remove(int takeId)
    {
        _stackTakes.Edit(l => l.RemoveIfExists(new[] { takeId }));
    }

    public void Clear()
    {
        _stackTakes.Edit(l => l.Clear());
    }

    #endregion

    #region IDisposable implementation

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _stackTakes.Dispose();
        }
        finally
        {
            // Set in finally, so the model is marked disposed even if SourceList.Dispose throws,
            // and a second call returns early.
            _isDisposed = true;
        }
    }

    #endregion
}
