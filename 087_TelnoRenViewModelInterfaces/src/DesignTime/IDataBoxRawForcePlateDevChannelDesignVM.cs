/*
 * Holds a channel name and an SIForce reading as plain auto-properties that any caller can read
 * and set.
 */
using TelnoRen.Common.Units;
namespace TelnoRen.ViewModel.Interfaces.DesignTime 
{
    public class IDataBoxRawForcePlateDevChannelDesignVM : IDataBoxRawForcePlateDevChannelVM
    {
        #region Properties

        public string Name
        {
            get; 
            set;
        }

        public SIForce Value
        {
            get; 
            set;
        }
        #endregion
    }
}
