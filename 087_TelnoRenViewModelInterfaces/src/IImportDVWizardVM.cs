/*
 * Exposes the same single CloseWizard event as IImportDVVM and has no other members.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IImportDVWizardVM
    {
        event Action CloseWizard;
    }
}
