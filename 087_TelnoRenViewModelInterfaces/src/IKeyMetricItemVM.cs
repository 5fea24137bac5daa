/*
 * Gives a read-only view of one key metric: its analysis result type, description, display value
 * and error state.
 */
using TelnoRen.Model.Interfaces.Analysis.Data;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IKeyMetricItemVM
    {
        AnalysisResultTypeEnum Type { get; }
        string Description { get; }
        string ErrorDescription { get; }
        bool HasError { get; }
        string Value { get; }
    }
}
