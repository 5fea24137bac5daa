/*
 * Attribute carrying a display description through DescriptionAttribute, plus dual-plate and
 * disabled flags that default to false and are fixed at construction.
 */
using System;
using MelraLin.Utils.Attributes;

namespace TelnoRen.Model.Interfaces.Analysis.Data;

[AttributeUsageAttribute(AttributeTargets.All)]
public sealed class AnalysisResultTypeAttribute : System.ComponentModel.DescriptionAttribute
{
    public AnalysisResultTypeAttribute(string description, bool isDualPlateResult = false, bool disabled = false) : base(description)
    {
        IsDualPlateResult = isDualPlateResult;
        Disabled = disabled;
    }

    public bool IsDualPlateResult
    {
        get;
    }

    public bool Disabled
    {
        get;
    }
}
