/*
 * Shared base for force-plate views, giving each a display name and two static checks that views
 * run before building anything from force-plate data.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.DataComputation.Hardware;
using TelnoRen.Common;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public abstract class FPDataView
    {
        #region Protected fields
        protected readonly object SyncRoot = new object();
        #endregion
            
        public abstract string Name { get; }



        /// <summary>
        /// True only when every listed channel holds no samples, and data with no channels also
        /// counts as empty. It reads data.Channels directly, so FPDataIsValid has to run first for
        /// possibly null input.
        /// </summary>
        public static bool FPDataIsEmpty(IForcePlateData data)
        {
            foreach (int conversionChannel in data.Channels)
            {
                if (data.GetData(conversionChannel).Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool FPDataIsValid(IForcePlateData data)
        {
            return (data != null && data.Count > 0);
        }

        #region Public constructors
        #endregion

        #region Public methods

        public string ToString()
        {
            return Name;
        }
        #endregion
        

    }
}
