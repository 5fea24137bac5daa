/*
 * A three-way outcome; Success is 0, so an unset value reads as Success.
 */
namespace TelnoRen.Model.Interfaces.Interaction.Enums;

public enum ThreeState
{
    Success,
    Warning,
    Failure
}
