/*
 * Three-valued outcome; Success is zero, so it is the default value.
 */
namespace MelraLin.WpfFramework.Enums;

public enum ThreeState
{
    Success,
    Warning,
    Failure
}
