/*
 * Immutable description of a test take: a motion plate version, a name, a swing type and the file
 * path of the take, all set once in the constructor.
 */
namespace TelnoRen.Collect.Interfaces
{
    public class TestTakeInfo
    {
        public readonly int MotionPlateVersion;
        public readonly string Name;
        public readonly string TakeFilepath;
        public readonly TestTakeSwingType TakeSwingType;

        public TestTakeInfo(int motionPlateVersion, string name, TestTakeSwingType takeSwingType, string takeFilepath)
        {
            MotionPlateVersion = motionPlateVersion;
            TakeSwingType = takeSwingType;
            Name = name;
            TakeFilepath = takeFilepath;
        }
    }
}
