/*
 * Declares a data box that adds one read-write Text string, with reactive notification and
 * disposal.
 */
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxCommentsVM : IDataBoxVM, IReactiveObject, IDisposable
    {
        string Text { get; set; }
    }
}
