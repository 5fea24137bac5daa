/*
 * Builds the force vectors for a recorded playback in one video viewport. The caller's identifier
 * is passed to the base unchanged. Its ViewPort picks whether the combined, front and back vectors
 * are fed from the model's A-suffixed or B-suffixed end position and COP sample streams. The six
 * callbacks have the same shape as the live view model's: Normal anchors a vector at a COP point,
 * JustLines draws it from the origin with a fixed offset, and any other behaviour throws.
 */
using System;
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataViews;

namespace TelnoRen.ViewModel.Analysis.ForceVectors
{
    /// <summary>
    /// VideoForceVectorPlaybackVM
    /// </summary>
    public sealed class VideoForceVectorPlaybackVM : VideoForceVectorVM
    {
        /// <summary>
        /// VideoForceVectorPlaybackVM
        /// </summary>
        /// <param name="forceVectorModel"></param>
        /// <param name="calibrationModel"></param>
        /// <param name="systemStateModel"></param>
        /// <param name="schedulers"></param>
        /// <param name="identifier"></param>
        public VideoForceVectorPlaybackVM(IForceVectorModel forceVectorModel,
            IForceVectorCalibrationModel calibrationModel,
            ISystemStateModel systemStateModel,
            ISchedulers schedulers, ForceVectorIdentifier identifier) : base(forceVectorModel, calibrationModel, systemStateModel, schedulers, identifier)
        {
            // Only ViewPort.A selects the A streams; every other viewport value falls to the B
            // branch.
            if (identifier.ViewPort == ViewPort.A)
            {
                // Combined vector for viewport A, driven by the A end positions and A COP samples.
                InitializeVector(forceVectorModel.EndPositionCombinedA,
                    forceVectorModel.CopSampleA,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                // Here the callback's sample parameter is non-nullable and its Cop
                                // point is used as is. Only the stance, further down, has an
                                // origin fallback.
                                VectorCombined.StartPosition = ScaleAndGetStartPosition(cop.Cop, default(Vector3D));
                                VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, cop.Cop, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                // Lines mode drops both the COP anchor and the offset, so the
                                // combined line starts from the origin.
                                VectorCombined.StartPosition = ScaleAndGetStartPosition(default, default(Vector3D));
                                VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, default, default(Vector3D));
                                break;
                            default:
                                // Unknown behaviour values throw ArgumentOutOfRangeException
                                // naming the behavior parameter.
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });

                // Front vector for viewport A, tied to the left foot.
                InitializeVector(forceVectorModel.EndPositionFrontA,
                    forceVectorModel.CopSampleA,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                // A sample without a stance anchors the front vector at the origin
                                // (0,0,0) instead of the left foot centre. Start and end use that
                                // same anchor.
                                VectorFront.StartPosition = ScaleAndGetStartPosition(cop.Stance?.LeftFootCenter??default, default(Vector3D));
                                VectorFront.EndPosition = ScaleAndGetEndPosition(pos, cop.Stance?.LeftFootCenter??default, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                // The positive StartPositionVector offset here and the negated one
                                // for the back vector put the two lines on opposite sides of the
                                // origin. For an offset (a,b,c), front starts from (a,b,c) and
                                // back from (-a,-b,-c) before scaling.
                                VectorFront.StartPosition = ScaleAndGetStartPosition(default, StartPositionVector);
                                VectorFront.EndPosition = ScaleAndGetEndPosition(pos, default, StartPositionVector);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });

                // Back vector for viewport A, anchored at the right foot centre of the stance.
                InitializeVector(forceVectorModel.EndPositionBackA,
                    forceVectorModel.CopSampleA,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                VectorBack.StartPosition = ScaleAndGetStartPosition(cop.Stance?.RightFootCenter ?? default, default(Vector3D));
                                VectorBack.EndPosition = ScaleAndGetEndPosition(pos, cop.Stance?.RightFootCenter??default, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                // Negating StartPositionVector places the back line opposite the
                                // front line.
                                VectorBack.StartPosition = ScaleAndGetStartPosition(default, -StartPositionVector);
                                VectorBack.EndPosition = ScaleAndGetEndPosition(pos, default, -StartPositionVector);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });
            }
            else
            {
                // B branch: same three vectors and callbacks as the A branch, but every stream is
                // the B one, so the second viewport follows its own recording.
                InitializeVector(forceVectorModel.EndPositionCombinedB,
                    forceVectorModel.CopSampleB,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                // As in viewport A, the combined vector is anchored directly at
                                // the sample's Cop point in Normal mode.
                                VectorCombined.StartPosition = ScaleAndGetStartPosition(cop.Cop, default(Vector3D));
                                VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, cop.Cop, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                VectorCombined.StartPosition = ScaleAndGetStartPosition(default, default(Vector3D));
                                VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, default, default(Vector3D));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });


                // Front vector for viewport B, fed by EndPositionFrontB and CopSampleB.
                InitializeVector(forceVectorModel.EndPositionFrontB,
                    forceVectorModel.CopSampleB,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                // A missing stance again falls back to the origin for both start
                                // and end.
                                VectorFront.StartPosition = ScaleAndGetStartPosition(cop.Stance?.LeftFootCenter??default, default(Vector3D));
                                VectorFront.EndPosition = ScaleAndGetEndPosition(pos, cop.Stance?.LeftFootCenter??default, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                // Same positive offset as the viewport A front vector, so both
                                // viewports lay out the per-foot lines alike.
                                VectorFront.StartPosition = ScaleAndGetStartPosition(default, StartPositionVector);
                                VectorFront.EndPosition = ScaleAndGetEndPosition(pos, default, StartPositionVector);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });

                // Back vector for viewport B, fed by EndPositionBackB and CopSampleB.
                InitializeVector(forceVectorModel.EndPositionBackB,
                    forceVectorModel.CopSampleB,
                    (Point3D pos, CopSample cop, ForceVectorBehaviorEnum behavior) =>
                    {
                        switch(behavior)
                        {
                            case ForceVectorBehaviorEnum.Normal:
                                // Right foot centre anchor, with the same origin fallback when the
                                // stance is absent.
                                VectorBack.StartPosition = ScaleAndGetStartPosition(cop.Stance?.RightFootCenter ?? default, default(Vector3D));
                                VectorBack.EndPosition = ScaleAndGetEndPosition(pos, cop.Stance?.RightFootCenter??default, default(Vector3D));
                                break;
                            case ForceVectorBehaviorEnum.JustLines:
                                // The negated offset mirrors the viewport B front line across the
                                // origin.
                                VectorBack.StartPosition = ScaleAndGetStartPosition(default, -StartPositionVector);
                                VectorBack.EndPosition = ScaleAndGetEndPosition(pos, default, -StartPositionVector);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(behavior));

                        }
                    });
            }
        }
    }
}
