/*
 * Builds a lesson animation definition from an animation name.
 */
namespace MelraLin.Video.Core;

public interface ILessonAnimationFactory
{
    ILessonAnimationDef Create(string animationName);
}
