/*
 * Reads and writes frame grabber parameters on an HAcqHandle through GetFramegrabberParam and
 * SetFramegrabberParam. The readers differ in how they fail: the Try variants return null,
 * GetParam wraps the error in HalconGetParamException, and GetParamSingle and GetParamMulti log
 * the error and rethrow it. Typed results go through the HTupleExtensions CastSingle and
 * CastMulti. TryGetParam also keeps a static cache, keyed by parameter name, that skips the read
 * straight after a failure. DebugLogging is a shared switch for logging each read and write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HalconDotNet;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Halcon.Devices;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.Halcon.Extensions;

internal static class HAcqHandleExtensions
{
    /// <summary>
    /// Maps a parameter name to whether its last TryGetParam read failed, and is shared by all
    /// handles because the key holds no handle.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> BadQueries = new ConcurrentDictionary<string, bool>();

    public static bool DebugLogging { get; set; }

    public static HTuple TryGetParam(this HAcqHandle acqHandle, string paramName)
    {
        HTuple result = null;

        // The first call for a name reads and stores the failure flag. Later calls alternate after
        // a failure: call 1 fails and stores true, call 2 sees true, skips the read, returns null
        // and stores false, and call 3 reads again.
        BadQueries.AddOrUpdate(paramName,
            (s) =>
            {
                result = TryGetParamInternal(acqHandle, s);
            
                if (DebugLogging)
                    Log.Video.Debug(FormattableStringFactory.Create("Adding/reading {0}, value {1}", paramName, result?.ToString() ?? "NULL"));
            
                // The stored flag is true only when the read gave null, meaning it failed.
                return result == null;
            },
            (s, b) =>
            {
                if (b == true)
                {
                    if (DebugLogging)
                        Log.Video.Debug(FormattableStringFactory.Create("Updating/reading {0}, last read failed, skipping", paramName));

                    return false;
                }

                result = TryGetParamInternal(acqHandle, s);

                if (DebugLogging)
                    Log.Video.Debug(FormattableStringFactory.Create("Updating/reading {0}, value {1}", paramName, result));

                return result == null;
            });
            
        // result stays null when the read was skipped or when it failed.
        return result;
    }

    /// <summary>
    /// Turns any exception from the read into null, which TryGetParam treats as a failure.
    /// </summary>
    private static HTuple TryGetParamInternal(this HAcqHandle acqHandle, string paramName)
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(acqHandle, paramName, out HTuple result);
            
            return result;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static HTuple GetParam(this HAcqHandle acqHandle, string paramName)
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(acqHandle, paramName, out HTuple result);
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} : {1}", paramName, result?.ToString() ?? "NULL"));
            return result;
        }
        catch (Exception e)
        {
            // Unlike the Try readers, the failure is raised as HalconGetParamException, with
            // paramName passed to AddData.
            throw new HalconGetParamException("Could not get parameter", e)
                    .AddData(paramName);
        }
    }
    
    /// <summary>
    /// Converts the tuple to a string array with ToSArr and throws just as GetParam does.
    /// </summary>
    public static IReadOnlyCollection<string> GetParamStringArray(this HAcqHandle acqHandle, string param)
    {
        return acqHandle.GetParam(param).ToSArr();
    }

    public static T? TryGetParamSingle<T>(this HAcqHandle acqHandle, string paramName) where T : struct
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(acqHandle, paramName, out HTuple result);
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} : {1}", paramName, result?.ToString() ?? "NULL"));
            // An empty tuple yields default(T), for example 0 for int, rather than null. A
            // two-element tuple makes CastSingle throw ArgumentException, which is caught below
            // and gives null.
            return result.CastSingle<T>();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static T GetParamSingle<T>(this HAcqHandle acqHandle, string paramName)
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(acqHandle, paramName, out HTuple result);
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} : {1}", paramName, result?.ToString() ?? "NULL"));
            return result.CastSingle<T>();
        }
        catch (Exception e)
        {
            // The warning is logged and the original exception is rethrown unwrapped.
            Log.Video.Warn(e);
            throw;
        }
    }

    public static T[] GetParamMulti<T>(this HAcqHandle acqHandle, string paramName)
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(acqHandle, paramName, out HTuple result);
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} : {1}", paramName, result?.ToString() ?? "NULL"));
            // A null tuple gives null and an empty one gives an empty array.
            return result.CastMulti<T>();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e);
            throw;
        }
    }

    public static void SetParam<T>(this HAcqHandle acqHandle, string paramName, T value)
    {
        try
        {
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} = {1}", paramName, value));
            
            // The typeof checks make each unboxing cast exact, so long, double and string reach
            // the matching operator overload. Any other T, int included, goes through new
            // HTuple(value).
            if (typeof(T) == typeof(long))
            {
                var v = (long)(object)value!;
                HOperatorSet.SetFramegrabberParam(acqHandle, paramName, v);
            }
            else if (typeof(T) == typeof(double))
            {
                var v = (double)(object)value!;
                HOperatorSet.SetFramegrabberParam(acqHandle, paramName, v);
            }
            else if (typeof(T) == typeof(string))
            {
                var v = (string)(object)value!;
                HOperatorSet.SetFramegrabberParam(acqHandle, paramName, v);
            }
            else
            {
                HOperatorSet.SetFramegrabberParam(acqHandle, paramName, new HTuple(value));
            }
        }
        catch (Exception e)
        {
            // paramName and value are attached through AddData so the failed assignment can be
            // identified.
            throw new HalconSetParamException("Could not set parameter value", e)
                   .AddData(paramName)
                   .AddData(value);
        }
    }

    /// <summary>
    /// Passes an already-built tuple straight through. Its debug log also shows the handle tuple.
    /// </summary>
    public static void SetParam(this HAcqHandle acqHandle, string paramName, HTuple value)
    {
        try
        {
            if(DebugLogging)
                Log.Video.Debug(FormattableStringFactory.Create("{0} {1} = {2}", acqHandle.AcqHandle, paramName, value));
            HOperatorSet.SetFramegrabberParam(acqHandle, paramName, value);
        }
        catch (Exception e)
        {
            throw new HalconSetParamException("Could not set parameter", e)
                   .AddData(paramName)
                   .AddData(value);
        }
    }
   
}
