/*
 * Holds the force frames for raw data export, stored as given.
 */
namespace TelnoRen.Model.ExportRawData.DataTypes
{
    public class ExportForceData
    {
        public readonly ForceFrame[] Frames;

        public ExportForceData(ForceFrame[] frames)
        {
            Frames = frames;
        }
    }
}
