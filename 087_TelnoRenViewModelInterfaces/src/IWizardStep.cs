/*
 * A wizard step with an inclusion flag, a header and an IsClosing event.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces;

public interface IWizardStep
{
    bool Included { get; set; }
    string Header { get; set; }
    event Action IsClosing;
}
