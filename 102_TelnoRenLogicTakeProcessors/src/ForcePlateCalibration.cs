/*
 * Calibrates a take's force plate data. If the take has samples, it first checks that channels 4,
 * 5, 2 and 3 carry units compatible with kilograms. It then takes a reference span from the first
 * sample to about one second later. If the peak summed load anywhere in the take reaches 40 kg, it
 * zero-sets the horizontal channels over that span. Finally it stores the average summed load over
 * the span as the person's weight in kilograms. Any exception, including the unit mismatch, is
 * caught and only logged.
 */
using System;
using TelnoRen.Collect.Common;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Logic.TakeProcessors
{
	public class ForcePlateCalibration : ITakeProcessor
	{
		/// <summary>
		/// A peak summed load below this threshold is taken to mean no person stood on the plate,
		/// so zero-setting is skipped.
		/// </summary>
		private readonly SIMass _minimumPersonWeight = SIMass.FromKilograms(40);
		/// <summary>
		/// Length of the reference span at the start of the take, used for both zero-setting and
		/// the weight average.
		/// </summary>
		private readonly TimeSpan _equilibriumDuration = TimeSpan.FromSeconds(1);

		public void Process(ITake take)
		{
		    try
		    {
		        IForcePlateData fpData = take.Data.ForcePlate;

		        //Check if there is any force plate data
		        if (fpData == null || fpData.Count == 0)
		        {
		            //Nothing more to do
		            return;
		        }

                // Only the first sample of each used channel is checked. The exception thrown here
                // is caught below and logged, so the take is left uncalibrated.
                if (!ForcePlateDataIsOK(fpData))
                    throw new Exception("Channels must be compatible with kilogram units");

		        // Channel 4 supplies the time base for the reference span.
		        IDataVector dv = fpData.GetData(4);

                //The first stretch is in general not reliable.
		        TimeSpan beginTime = dv.FirstElement.Time;
                TimeSpan beginTime2 = beginTime + _equilibriumDuration;

                // If the recording is shorter than the equilibrium duration, the span ends at the
                // last sample instead. Example: first sample at 0 s and last at 5 s gives an end
                // near 1 s, while a last sample at 0.6 s gives a span of 0 s to 0.6 s.
                TimeSpan timeToUse = dv.LastElement.Time >= beginTime2 ? dv.GetFirstAfter(beginTime2).Time : dv.LastElement.Time;

		        var rem = new TimeInterval(beginTime, timeToUse);

		        SIMass maxWeight = GetMaxWeight(fpData);
		        // Zero-setting needs evidence of a person somewhere in the take, but the weight
		        // below is updated either way.
		        if(maxWeight < _minimumPersonWeight)
		        {
                    Log.Model.Debug(string.Format("Maximum measured weight of {0} was not considered to be a human standing on the force plate.", maxWeight));
		        }
		        else
		        {
				//Zero set horizontal channels
				ZeroSetHorizontalData(fpData, rem);
		        }

		        //Update person weight
		        fpData.PersonWeight = GetAverageWeight(fpData, rem).Kilograms;
                Log.Model.Debug(string.Format("Calibrated person weight to {0} kg.", fpData.PersonWeight.ToString("#0.0")));
		    }
		    catch (Exception e)
		    {
		        Log.Model.Debug("Force plate calibration failed: " + e);
		    }
		}

        /// <summary>
        /// For each horizontal channel, averages its values over the interval. It then rebuilds the
        /// whole channel with that average subtracted from every sample, so the interval's mean
        /// becomes zero. Example: interval values 2, 4 and 6 average to 4, so a sample of 10
        /// anywhere in the channel becomes 6.
        /// </summary>
        static void ZeroSetHorizontalData(IForcePlateData fpData, TimeInterval ival)
        {
            //Do zero setting 
            foreach (ForcePlateHelper.Channels i in ForcePlateHelper.HorizontalChannels)
            {
                int channel = (int)i;
                //Get data vector
                IDataVector dv = fpData.GetData(channel);

                //Get interval
                IDataVector interval = dv.GetInterval(ival);

                //Get average value
                double avg = 0;
                foreach (DataInfo di in interval)
                {
                    avg += di.Value;
                }
                avg /= interval.Count;

                Log.Model.Debug(string.Format("Zero setting channel {0} by {1}.", ForcePlateHelper.GetChannelName(channel), avg));

                //Substract average value from datavector
                var newInterval = new DataVector();
                // Corrected samples are collected in a separate vector, keeping each sample's unit
                // and time, before dv is cleared and refilled.
                foreach (DataInfo di in fpData.GetData(channel))
                {
                    var newdi = new DataInfo(di.Unit, di.Value - avg, di.Time);
                    newInterval.Add(newdi);
                }

                //Update data
                dv.Clear();
                dv.AddRange(newInterval);
            }
        }

		static TimeInterval FindIntervalStandingStill(ITake take)
		{
			//A fixed interval starting at one second
			return new TimeInterval(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
		}

	    /// <summary>
	    /// Adds up the four-channel sum of each sample in the interval, converted to kilograms, and
	    /// divides by the interval's sample count. Example: two samples summing to 70 kg and 72 kg
	    /// give 71 kg.
	    /// </summary>
	    static SIMass GetAverageWeight(IForcePlateData fpData, TimeInterval interval)
		{
			SIMass ret = SIMass.FromKilograms(0);

			IForcePlateData newdata = fpData.GetInterval(interval);

			// i = index
			for (int i = 0; i < newdata.Count; ++i)
			{
                DataInfo t1 = newdata.GetData(4)[i];
                DataInfo b1 = newdata.GetData(5)[i];
                DataInfo t2 = newdata.GetData(2)[i];
                DataInfo b2 = newdata.GetData(3)[i];
				DataInfo sum = t1 + b1 + t2 + b2;
				ret += SIMass.FromKilograms(SIUnits.ToKilogram(sum.Value, SIUnits.Parse(sum.Unit)));
			}

			return ret / newdata.Count;
		}

	    /// <summary>
	    /// Requires the first sample of channel 4 to be kilogram-compatible, and the pairs 4/5, 2/3
	    /// and 4/2 to be compatible with each other, so the four-channel sums can be converted to
	    /// kilograms.
	    /// </summary>
	    private static bool ForcePlateDataIsOK(IForcePlateData fpData)
        {
			//Check the channels we're going to use

            DataInfo t1 = fpData.GetData(4)[0];
            DataInfo b1 = fpData.GetData(5)[0];
            DataInfo t2 = fpData.GetData(2)[0];
            DataInfo b2 = fpData.GetData(3)[0];

            if (!SIUnits.IsCompatible(SIUnits.Parse(t1.Unit), SIUnitTypes.kg) ||
                !SIUnits.IsCompatible(SIUnits.Parse(t1.Unit), SIUnits.Parse(b1.Unit)) ||
                !SIUnits.IsCompatible(SIUnits.Parse(t2.Unit), SIUnits.Parse(b2.Unit)) ||
                !SIUnits.IsCompatible(SIUnits.Parse(t1.Unit), SIUnits.Parse(t2.Unit)))
            {
                return false;
            }
            
			return true;
		}

		/// <summary>
		/// Scans every sample of the whole take, not just the reference span, and keeps the largest
		/// four-channel sum in kilograms. Because it starts from 0 kg, a take whose sums are all
		/// negative yields 0 kg.
		/// </summary>
		static SIMass GetMaxWeight(IForcePlateData fpData)
		{
			SIMass ret = SIMass.FromKilograms(0);

			for (int i = 0; i < fpData.Count; ++i)
			{
                DataInfo t1 = fpData.GetData(4)[i];
                DataInfo b1 = fpData.GetData(5)[i];
                DataInfo t2 = fpData.GetData(2)[i];
                DataInfo b2 = fpData.GetData(3)[i];
                DataInfo sum = t1 + b1 + t2 + b2;
                SIMass m = SIMass.FromKilograms(SIUnits.ToKilogram(sum.Value, SIUnits.Parse(sum.Unit)));

				if (m > ret)
					ret = m;
			}

			return ret;
		}
        
    }
}
