/*
 * Maps each DataBoxType value to a new instance of its data box control and returns it as
 * IDataBox. The class is abstract and holds only this static method, so callers use it without an
 * instance.
 */
using System;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public abstract class DataBoxFactory
    {
        public static IDataBox CreateDataBox(DataBoxType type)
        {
            IDataBox dataBox;
            // Each call creates a fresh control. A DataBoxType value with no case here reaches
            // default and throws, so any value added to the enum needs a matching case.
            switch (type)
            {
                case DataBoxType.Spinkick:
                    dataBox = new SpinKickBox();
                    break;

                case DataBoxType.COG:
                    dataBox = new COGBox();
                    break;

                case DataBoxType.Launchmonitor:
                    dataBox = new LaunchMonitorBox3();
                    break;

                case DataBoxType.SwingDynamics:
                    dataBox = new DynamicsBox();
                    break;

                case DataBoxType.RawTactilus:
                    dataBox = new PressurePadDevBox();
                    break;

                case DataBoxType.RawForceplate:
                    dataBox = new ForcePlateChannelBox();
                    break;

                case DataBoxType.RotationalForce:
                    dataBox = new RotationalForce();
                    break;

                case DataBoxType.Empty:
                    dataBox = new EmptyBox();
                    break;

                case DataBoxType.Acceleration:
                    dataBox = new AccelerationBox();
                    break;

                case DataBoxType.Comments:
                    dataBox = new CommentsBox();
                    break;

                default:
                    throw new Exception("Could not find implementation for data box type. Verify the switch() statement is updated.");
            }

            return dataBox;
        }
    }
}
