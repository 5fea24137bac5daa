/*
 * Holds a read-only list of person torque views.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis;
public interface ITorquePersonZAnalysis
{
    IReadOnlyList<ITorquePersonView> Views { get; }
}
