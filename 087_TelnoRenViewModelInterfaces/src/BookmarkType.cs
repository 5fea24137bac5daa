/*
 * Names three swing positions; Impact is the zero, default value.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum BookmarkType
{
    Impact,
    TopOfBackSwing,
    StartOfTakeAway
}
