/*
 * Keeps semicolon-separated list variables in the current process environment, adding a value only
 * when it is absent and dropping every entry that contains a given substring.
 */
using System;
using System.Linq;

namespace MelraLin.Win32.SystemEnvironment;

public static class EnvironmentVariableHelper
{
  public static void AddToEnvironmentPathListVariable(string name, string value)
  {
    if (value == null) return;
    var environmentVariable = Environment.GetEnvironmentVariable(name);
    // The presence test is a substring check on the whole variable, not a per-entry comparison.
    if (environmentVariable == null || !environmentVariable.Contains(value)) Environment.SetEnvironmentVariable(name, environmentVariable + ";" + value);
  }

  public static void RemoveEntriesFromEnvironmentPathListVariable(string name, string listMatch)
  {
    var environmentVariable = Environment.GetEnvironmentVariable(name);
    if (environmentVariable == null || !environmentVariable.Contains(listMatch)) return;
    var results = environmentVariable.Split(';');
    // Entries are matched by substring, so "A;B1;C" with "B" becomes "A;C".
    var updated = string.Join(';', results.Where(x => !x.Contains(listMatch)));
    Environment.SetEnvironmentVariable(name, updated);
  }
}
