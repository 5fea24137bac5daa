/*
 * Extends ITakeVM for takes on the stack with remove and delete commands and an export request.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using MelraLin.Utils;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IStackTakeVM : ITakeVM, IDisposable
    {
        /// <summary>
        /// Carries a read-only list of ints rather than take objects.
        /// </summary>
        event Action<IReadOnlyList<int>> RequestExportTakes;

        ICommand RemoveTakeCommand { get; }
		ICommand DeleteTakeCommand { get; }

        bool UseDxRendering { get; }
    }
}
