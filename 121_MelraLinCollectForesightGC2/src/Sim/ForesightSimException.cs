/*
 * Declares a sealed exception type that carries only a message string.
 */
namespace MelraLin.Collect.ForesightGC2.Sim;

public sealed class ForesightSimException(string message) : Exception(message);
