/*
 * Reads flags from the AnalysisResultTypeAttribute on an AnalysisResultTypeEnum member through
 * reflection. Both methods take the same path: reject values with no named member, find the
 * member's attribute, and return false when either the name or the attribute is missing.
 */
using System;
using System.Reflection;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public static class AnalysisResultTypeExtensions
    {
        public static Boolean IsDualPlateResult(this AnalysisResultTypeEnum analysisResultTypeEnum)
        {
            // Enum.GetName returns null for a value that matches no named member, such as a cast
            // integer. Returning false here keeps GetMember(...)[0] from indexing an empty array.
            if (Enum.GetName(typeof(AnalysisResultTypeEnum), analysisResultTypeEnum) is not { } enumObj)
                { return false; }

            return analysisResultTypeEnum
                   .GetType()
                   .GetMember(analysisResultTypeEnum.ToString())[0]
                   .GetCustomAttribute<AnalysisResultTypeAttribute>()
                   ?.IsDualPlateResult ?? false;
        }
        
        public static Boolean IsDisabled(this AnalysisResultTypeEnum analysisResultTypeEnum)
        {
            if (Enum.GetName(typeof(AnalysisResultTypeEnum), analysisResultTypeEnum) is not { } enumObj)
                { return false; }

            return analysisResultTypeEnum
                   .GetType()
                   .GetMember(analysisResultTypeEnum.ToString())[0]
                   .GetCustomAttribute<AnalysisResultTypeAttribute>()
                   ?.Disabled ?? false;
        }
    }
}
