using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;
using Xunit;

namespace MotionCatalyst.Tests.VideoML
{
    /// <summary>
    /// Pre-processing layout rules: the NCHW input tensors of the person and pose models, and the batch padding of
    /// per-frame arrays.
    /// </summary>
    public class TensorLayoutTests
    {
        [Fact]
        public void Model_inputs_are_batch_channel_height_width()
        {
            Assert.Equal([2L, 3L, 640L, 640L], PersonDetectModelDefinition.RTMDet_M_F32.InputShape(2));
            Assert.Equal([1L, 3L, 320L, 320L], PersonDetectModelDefinition.RTMDet_N_F32.InputShape(1));
            // The pose model input is portrait, 288 wide and 384 high: height comes before width.
            Assert.Equal([4L, 3L, 384L, 288L], PoseDetectModelDefinition.RTMPose_X_F32.InputShape(4));
        }

        [Fact]
        public void Expanding_repeats_the_whole_array_back_to_back_and_refuses_a_wrong_output_length()
        {
            Assert.Equal([1, 2, 1, 2, 1, 2], ArrayHelper.ExpandArray([1, 2], 3));
            Assert.Throws<ArgumentException>(() => ArrayHelper.ExpandArray([1, 2], new int[5], 3));
        }
    }
}
