/*
 * An exception for a missing environment variable; the variable's name is passed to AddData on the
 * exception.
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.ForesightGC2.Sim;

internal sealed class EnvironmentVariableNotFoundException : Exception
{
    public EnvironmentVariableNotFoundException(string environmentVariable)
        : base("Environment variable not set")
    {
        this.AddData(environmentVariable);
    }
}
