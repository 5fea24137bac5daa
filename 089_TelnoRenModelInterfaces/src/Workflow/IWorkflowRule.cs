/*
 * Workflow rule with an explicit Register step. The rule is disposable, so whoever holds one
 * should dispose it.
 */
using System;

namespace TelnoRen.Model.Interfaces.Workflow
{
    public interface IWorkflowRule : IDisposable
    {
        void Register();
    }
}
