/*
 * Wraps an untyped result together with its result-type enum value. Callers read the result back
 * through a type-checked GetResult, compare statistics by result only, and use CanBeDisplayed to
 * exclude dictionary and array results.
 */
using System;
using System.Collections;

namespace TelnoRen.Model.Interfaces.Analysis.Data;

public class BaseStatistic : IBaseStatistic
{
    public AnalysisResultTypeEnum Type
    {
        get;
    }

    public BaseStatistic(object result, AnalysisResultTypeEnum type)
    {
        _result = result;
        Type = type;
    }

    public TResult GetResult<TResult>()
    {
        // A type pattern never matches null, so a null result throws here even when TResult is
        // nullable.
        return _result switch
        {
                TResult value => value,
                _ => throw new InvalidCastException($"Failed to get result for statistic {ToString()}: Result is not of provided type {typeof(TResult)}")
        };
    }

    public override bool Equals(object? obj)
    {
        // Equality needs the same runtime type and equal results; Type is not compared.
        if (obj == null || !GetType().Equals(obj.GetType()))
        {
            return false;
        }

        var other = (BaseStatistic)obj;
        return _result.Equals(other._result);
    }

    public override int GetHashCode()
    {
        return _result.GetHashCode();
    }

    public bool CanBeDisplayed()
    {
        return _result switch
        {
                IDictionary _ => false,
                Array _ => false,
                _ => true
        };
    }

    public override string ToString()
    {
        return _result?.ToString() ?? string.Empty;
    }

    private readonly object _result;
}
