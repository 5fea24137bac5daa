/*
 * Declares only a CloseWizard event, which listeners subscribe to in order to be told when to
 * close.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IImportDVVM
    {
        event Action CloseWizard;
    }
}
