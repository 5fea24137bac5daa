/*
 * Places TBS at the midpoint between the Q and R points of a given QRSTU set. The view argument is
 * not read, and Successful is set in the constructor.
 */
using System;
using TelnoRen.Model.DataComputation.DataViews;

namespace TelnoRen.DALRETIX.Analysis
{
    public class AnalyzeTBS
    {
        public Boolean Successful { get; private set; }
        public TimeSpan TBS { get; private set; }

        public AnalyzeTBS(AngularMomentumView data, KeyPoints.QRSTU QRSTU) {
            // Averaging ticks as a double rounds to the nearest tick; for example, Q = 1000 ms and
            // R = 1400 ms give 1200 ms.
            this.TBS = TimeSpan.FromTicks(Convert.ToInt64((QRSTU.Q.Ticks + QRSTU.R.Ticks) / 2.0d));
            this.Successful = true;
            }

        public static AnalyzeTBS Analyze(AngularMomentumView data, KeyPoints.QRSTU qrstu) {
            var retval = new AnalyzeTBS(data, qrstu);
            if (retval.Successful) {
                return retval;
                }

            return null;
            }
        }
}
