/*
 * Dictionary keyed by result type, with values restricted to IBaseStatistic.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public sealed class ResultDictionary<T> : Dictionary<AnalysisResultTypeEnum, T> where T : IBaseStatistic
    {
    }
}
