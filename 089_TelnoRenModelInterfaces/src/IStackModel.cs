/*
 * Stack of take IDs: add or remove single IDs or batches, clear all, and observe the current list.
 */
using DynamicData;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces;

public interface IStackModel : IDisposable
{
    void Add(IEnumerable<int> takeIds);
    void Add(int takeId);
    void Remove(IEnumerable<int> takeIds);
    void Remove(int takeId);
    void Clear();
    IObservableList<int> StackTakes { get; }
}
