/*
 * Analysis results tied to one take, holding swing phase time intervals keyed by phase; Clear
 * resets the results.
 */
using System.Collections.Generic;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.Model.Interfaces
{
    public interface IAnalysisData
    {
        ITake Take { get; }

        IDictionary<SwingPhases, TimeInterval> PhaseInfo { get; set; }

        void Clear();
    }
}
