/*
 * Aligns a take's force plate timestamps with the expected impact time taken from the capture
 * settings. It searches the total vertical force of an angular momentum view for its strongest
 * value within one second either side of the expected impact. The first peak reaching half that
 * maximum marks the impact. Every sample on every channel is then shifted so that peak lands on
 * the expected time. A missing take or missing take data throws, missing plate data does nothing,
 * and errors during the sync are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.Logic.TakeProcessors
{
    public class ForcePlateSync : ITakeProcessor
    {

        public void Process(ITake take)
        {
            // The configured time before impact is the reference point where the force peak should
            // sit.
            TimeSpan impactTime = SettingsModel.Instance.Capture.TakeDurationBeforeImpact;
            SyncForcePlateData(take, impactTime);
        }

        public static void SyncForcePlateData(ITake take, TimeSpan impactTime)
        {
            if (take == null || take.Data == null)
            {
                throw new ArgumentNullException("take");
            }

            //Check if there is any force plate data
            if (take.Data.ForcePlate == null || take.Data.ForcePlate.Count == 0)
            {
                //Nothing more to do
                return;
            }

            MotionPlateVersion mpVersion = MotionPlateSpecifications.GetFromVersionNumber(take.Data.MotionPlateVersion);

            try
            {
                //Get data from view
                AngularMomentumView fpView = AngularMomentumView.Create(mpVersion, take.Data.ForcePlate, take.Session.Student.IsLinks);

                //Find the sync error
                TimeSpan syncError = GetSyncError(fpView, impactTime);

                //Shift time spans, the force plate data will be as accurate as the timing app.
                Log.Model.Debug("Syncing force plate data: " + (int)syncError.TotalMilliseconds + "ms");

                // The measured offset is negated so the peak moves onto the reference time.
                // Example: a reference of 3.0 s and a peak at 3.2 s give an offset of +200 ms, so
                // every sample moves back by 200 ms.
                ShiftTimeSpans(take.Data.ForcePlate, -syncError);


            }
            catch (Exception e)
            {
                string message = "There was an error synchronizing the force plate data. " +
                                       "This will probably cause the force plate data to be out of sync with the video picture.\n" +
                                       "Technical info. " + e;

                Log.Model.Debug(message);
            }

        }


        /// <summary>
        /// Gets the peak error.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="referenceTime">The reference time. The time where the impact is expected to occur</param>
        /// <returns></returns>
        private static TimeSpan GetSyncError(AngularMomentumView force, TimeSpan referenceTime)
        {
            if (force == null)
            {
                throw new ArgumentNullException("force");
            }

            // Converts the total vertical force channel into analysis samples, using the unit of
            // its first element for all of them.
            IList<AnalyzeInfo1D> samples = AnalysisHelper.CalculateAnalysisData(TimeSampleHelper.ToTimeSamples(force.FZTotal), force.FZTotal.FirstElement.Unit);
            
            //Find max peak, assume +/- 1 sec around expected impact.  This avoids risk of finding false peaks
            TimeSpan searchBegin = referenceTime - TimeSpan.FromMilliseconds(1000);
            TimeSpan searchEnd = referenceTime + TimeSpan.FromMilliseconds(1000);
            AnalyzeInfo1D maxPoint = Numerics.FindMax(samples, searchBegin, searchEnd);

            // Only peaks reaching at least half the window's maximum count as sync candidates. For
            // example, a maximum of 1600 gives a threshold of 800.
            double minPeakForce = 0.5 * maxPoint.Element.Value;

            IList<AnalyzeInfo1D> peaks = Numerics.FindTops(samples, minPeakForce, searchBegin, searchEnd);

            if (peaks == null || peaks.Count == 0)
            {
                Log.Model.Debug("ForcePlateSync.GetSyncError(): No sync peak was found in force plate data, can't identify sync error.");
                // Returning zero makes the caller skip the shift, since ShiftTimeSpans ignores a
                // zero offset.
                return TimeSpan.Zero;
            }

            if (peaks.Count > 1)
            {
                Log.Model.Debug("Take sync warning: Found " + peaks.Count + " peaks valid as sync points. Choosing the first one.");
            }
            else
            {
                Log.Model.Debug("Take sync success: Found only one valid peak as sync point, should be reliable.");
            }
            
            // When several peaks qualify, the first in the returned list is used.
            AnalyzeInfo1D impactPeak = peaks[0];
            TimeSpan syncError = impactPeak.Time;

            //Check so that syncError is reasonable
            var syncErrorLimit = TimeSpan.FromMilliseconds(1000);
            // The result is the peak's time relative to the reference, not its absolute time. A
            // positive value means the peak came later than expected.
            var diff = syncError - referenceTime;
            if (diff < -syncErrorLimit || diff > +syncErrorLimit)
            {
                Log.Model.Warn("ForcePlateSync.GetSyncError(): Sync error [" + diff.TotalMilliseconds.ToString("#0") + "ms]" +
                               "was greater than [" + syncErrorLimit.TotalMilliseconds.ToString("#0") + "ms]! " +
                               "Force plate data will not be in sync with the video picture.");
                // A zero result leaves the timestamps unshifted.
                return TimeSpan.Zero; // Data is likely broken
            }

            return diff;
        }

        /// <summary>
        /// Adds the offset to the time of every sample on every channel. Each element is read,
        /// changed and written back so the new time is stored in the vector. A zero offset returns
        /// at once.
        /// </summary>
        private static void ShiftTimeSpans(IForcePlateData fpData, TimeSpan timeToShift)
        {
            if (timeToShift == TimeSpan.Zero)
                return;

            foreach (int channel in fpData.Channels)
            {
                IDataVector dv = fpData.GetData(channel);
                
                for (int j = 0; j < dv.Count; j++)
                {
                    DataInfo di = dv[j];
                    di.Time += timeToShift;
                    dv[j] = di;
                }
            }
        }

    }
}
