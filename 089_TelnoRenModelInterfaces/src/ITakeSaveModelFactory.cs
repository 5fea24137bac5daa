/*
 * Creates a take save model for a trigger time relative to the take.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public interface ITakeSaveModelFactory
{
    ITakeSaveModel Create(TimeSpan triggerTimeRelativeToTake);
}
