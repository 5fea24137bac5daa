using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TelnoRen.Utilities.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Gets this exception and all of its nested inner exceptions.
    /// </summary>
    /// <param name="ex">the parent exception.</param>
    /// <param name="maxDepth">max depth to look through nested exceptions.</param>
    /// <returns>this exception and all its nested exceptions.</returns>
    public static IEnumerable<Exception> GetInnerExceptions(this Exception? ex,int maxDepth = 5)
    {
        if (ex == null)
        {
            yield break;
        }
        if (maxDepth <= 0)
        {
            yield break;
        }
        yield return ex;

        if (ex is AggregateException aggex)
        {
            // Each child recurses with one less depth, so deep aggregates are cut off too.
            foreach (var ie in aggex.InnerExceptions.SelectMany(ie => ie.GetInnerExceptions(maxDepth - 1)))
            {
                yield return ie;
            }
        }

        foreach (var inner in ex.InnerException.GetInnerExceptions(maxDepth - 1))
        {
            yield return inner;
        }
    }

    /// <summary>
    /// Assembly (name) of every frame in this exception's stack trace,
    /// with nested inner exceptions included. Framework assemblies
    /// (System.*) are skipped, everything else is reported as-is.
    /// </summary>
    public static IReadOnlyList<string> GetFrameAssemblyNames(this Exception ex)
    {
        var names = new List<string>();

        foreach(var innerEx in ex.GetInnerExceptions())
        {
            foreach (var frame in new StackTrace(innerEx, false).GetFrames())
            {
                // GetMethod can return null; those frames are skipped.
                var assemblyName = frame.GetMethod()?.Module.Assembly.GetName().Name;
                if (assemblyName == null || IsRuntimeAssembly(assemblyName)) continue;
                names.Add(assemblyName);
            }
        }
        
        return names;
    }

    /// <summary>
    /// Does every frame in the stack trace (framework assemblies aside) originate from
    /// an assembly the given predicate accepts? Pass the predicate rather than baking
    /// one in - what counts as an own assembly is the caller's call to make.
    /// </summary>
    public static bool OriginatesOnlyFrom(this Exception ex, Func<string, bool> isOwnAssembly) => 
        OriginatesOnlyFrom(GetFrameAssemblyNames(ex), isOwnAssembly);

    /// <summary>
    /// Stops at the first name the predicate rejects.
    /// </summary>
    public static bool OriginatesOnlyFrom(IEnumerable<string> frameAssemblyNames, Func<string, bool> isOwnAssembly)
    {
        if (frameAssemblyNames == null) throw new ArgumentNullException("frameAssemblyNames");
        if (isOwnAssembly == null) throw new ArgumentNullException("isOwnAssembly");
        var any = false;
        foreach(var n in frameAssemblyNames)
        {
            if (isOwnAssembly(n) == false) return false;
            any = true;
        }

        // No frames yields false, so an exception with no non-framework frames never counts as
        // own.
        return any;
    }

    /// <summary>
    /// This is an ordinal prefix test: any name starting "System" is skipped, and no other
    /// framework names are.
    /// </summary>
    private static bool IsRuntimeAssembly(string assemblyName) => assemblyName.StartsWith("System", StringComparison.Ordinal);
}
