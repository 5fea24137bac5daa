/*
 * Converts each pixel of a frame through a grid of two-column lookup tables addressed by two
 * sorted integer axes, and saves and restores that grid through the Mx serializer. calibrate
 * brackets the frame's settings between neighbouring axis keys with findInterpolationLocs. psi2us
 * then reads up to four corner tables through getCalibratedPressure, which binary-searches a table
 * with getInterpolationIndex and interpolates linearly, and blends the results by log-space
 * distance from getLogMag. The two SortedList indexes map an axis key to its position in
 * m_calStore, so lookup and serialization both rely on keys and positions staying aligned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ZalreTro
{
    /// <summary>
    /// A version of MXSensor calibration that operates on a grid/box system
    /// </summary>
    /// 
    [SerializationVersion(1)]
	[ClassId("68502C83-7AB3-491d-986A-D426EA70CB2F")]
    public class BoxCalibration : IBoxCalibration, IMxSerializable
    {
        /// <summary>
        /// Maps each delay key to the first index of m_calStore; its sorted keys are what the
        /// bracket searches walk.
        /// </summary>
        private SortedList<int, int> m_delayIdx;
        /// <summary>
        /// Maps each gain key to the second index of m_calStore.
        /// </summary>
        private SortedList<int, int> m_gainIdx;
        /// <summary>
        /// Only read and written during serialization; no lookup in this class uses it.
        /// </summary>
        private SortedList<int, int> m_delta_uSIdx;
        private String m_name;
        /// <summary>
        /// Grid of tables addressed as [delay position, gain position]; in each table, column 0 of
        /// a row is the sorted search value and column 1 is the output value.
        /// </summary>
        private ushort[,][,] m_calStore;
        /// <summary>
        /// Becomes the frame's scale after calibrate, and divides the column 1 values in XML
        /// output.
        /// </summary>
        private double m_scale;

        /// <summary>
        /// Field initializers for the static lists run before this body, so the lists exist even
        /// though they are declared below. Each table maps a key to its position, giving the
        /// fallback indexes that the deserializing constructor uses.
        /// </summary>
        static BoxCalibration()
        {
            m_defaults.Add(1, 0);
            m_defaults.Add(2, 1);
            m_defaults.Add(4, 2);
            m_defaults.Add(8, 3);
            m_defaults.Add(16, 4);
            m_defaults.Add(32, 5);
            m_defaults.Add(64, 6);
            m_defaults.Add(128, 7);
            m_defaults.Add(255, 8);

            m_defaultsG2.Add(1, 0);
            m_defaultsG2.Add(2, 1);
            m_defaultsG2.Add(4, 2);
            m_defaultsG2.Add(8, 3);
            m_defaultsG2.Add(16, 4);
            m_defaultsG2.Add(32, 5);
            m_defaultsG2.Add(64, 6);
            m_defaultsG2.Add(128, 7);
            m_defaultsG2.Add(250, 8);

            m_gpsi.Add(1489, 0);
            m_gpsi.Add(2168, 1);
            m_gpsi.Add(3254, 2);
            m_gpsi.Add(4610, 3);
            m_gpsi.Add(6690, 4);
            m_gpsi.Add(8000, 5);
            m_gpsi.Add(9860, 6);
            m_gpsi.Add(29590, 7);
            m_gpsi.Add(46400, 8);
            m_gpsi.Add(55400, 9);
            m_gpsi.Add(98700, 10);
            m_gpsi.Add(178000, 11);
            m_gpsi.Add(326300, 12);
            m_gpsi.Add(550000, 13);
            m_gpsi.Add(1773000, 14);
            m_gpsi.Add(3248000, 15);
        }

        private static double DEFAULT_SCALE = 1000000;
        private static SortedList<int, int> m_defaults = new SortedList<int, int>();
        private static SortedList<int, int> m_defaultsG2 = new SortedList<int, int>();
        private static SortedList<int, int> m_gpsi = new SortedList<int, int>();

        /// <summary>
        /// Starts with empty indexes; m_calStore, m_name and m_scale keep their default values.
        /// </summary>
        private BoxCalibration()
        {
            m_delayIdx = new SortedList<int, int>();
            m_gainIdx = new SortedList<int, int>();
            m_delta_uSIdx = new SortedList<int, int>();
        }

        protected BoxCalibration(MxSerializationInfo info, MxSerializationType type)
        {
            // Any exception in this block, such as a missing entry, a wrong array type or a
            // duplicate key making SortedList.Add throw, replaces all three indexes with the
            // static defaults together.
            try
            {
				int[] delays = (int[])info.GetValue(ResourceStrings.LookupString(1965464169));
                int[] gains = (int[])info.GetValue(ResourceStrings.LookupString(1965464191));
                int[] deltaus = (int[])info.GetValue(ResourceStrings.LookupString(1965464140));
                m_delayIdx = new SortedList<int, int>();
                // Each key maps to its position in the stored array, so delays {1, 2, 4} give 1→0,
                // 2→1 and 4→2.
                for (int i = 0; i < delays.Length; i++)
                    m_delayIdx.Add(delays[i], i);
                m_gainIdx = new SortedList<int, int>();
                for (int i = 0; i < gains.Length; i++)
                    m_gainIdx.Add(gains[i], i);
                m_delta_uSIdx = new SortedList<int, int>();
                for (int i = 0; i < deltaus.Length; i++)
                    m_delta_uSIdx.Add(deltaus[i], i);

            }
            catch(Exception) 
            {
                // These assign the static lists themselves, so every instance that falls back
                // shares the same three objects.
                m_delayIdx = m_defaults;
                m_gainIdx = m_defaultsG2;
                m_delta_uSIdx = m_gpsi;
            }

            // The 4-D form that getBinaryData writes is tried first and copied into a jagged grid
            // of per-cell tables; if the stored value is not that type, the cast throws and the
            // jagged form is read directly.
            try
            {
				ushort[,,,] modified = (ushort[,,,])info.GetValue(ResourceStrings.LookupString(1965464144));

                m_calStore = new ushort[modified.GetLength(0),modified.GetLength(1)][,];
                for (int g = 0; g < modified.GetLength(0); g++)
                {
                    for (int g2 = 0; g2 < modified.GetLength(1); g2++)
                    {
                        m_calStore[g, g2] = new ushort[modified.GetLength(2), modified.GetLength(3)];
                        for (int d = 0; d < modified.GetLength(2); d++)
                        {
                            for (int pr = 0; pr < modified.GetLength(3); pr++)
                            {
                                m_calStore[g, g2][d, pr] = modified[g, g2, d, pr];
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
				m_calStore = (ushort[,][,])info.GetValue(ResourceStrings.LookupString(1965464144));
            }

			// Unlike the entries above, these reads have no fallback, so any exception they raise
			// leaves the constructor.
			m_scale = info.GetDouble(ResourceStrings.LookupString(1965464096));
			m_name = info.GetString(ResourceStrings.LookupString(1965463670));
        }

        /// <summary>
        /// Name of calibration
        /// </summary>
        /// 
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Loads a BoxCalibration object from the file system
        /// </summary>
        /// <param name="filename">Full file name to file system file</param>
        /// <returns>A BoxCalibration object</returns>
        /// <exception cref="MxReadCalibrationException">Thrown if the file is corrupted or 
        /// not a serialized BoxCalibration object</exception>
        public static BoxCalibration loadFromFile(String filename)
        {
			// A missing file is reported as MxReadCalibrationException instead of surfacing as a
			// failure to open the file.
			if (!File.Exists(filename))
				throw new MxReadCalibrationException(ResourceStrings.LookupString(1965464115), null); 	
			// The using block closes the file once the stream overload returns or throws.
			using (Stream stream = File.OpenRead(filename))
				return loadFromFile(stream);
        }

        /// <summary>
        /// The caller keeps ownership of the stream; this method does not close it.
        /// </summary>
        public static BoxCalibration loadFromFile(Stream stream)
        {
            BoxCalibration result = null;

            // Any failure, including the cast when the stream holds a different type, is rethrown
            // as MxReadCalibrationException, and the caught exception is not passed on.
            try
            {
                result = (BoxCalibration)new BinarySerializer().Deserialize(stream);
            }
			catch (Exception) 
			{ 
				throw new MxReadCalibrationException(ResourceStrings.LookupString(1965464093), null);
			}

            return result;
        }

        /// <summary>
        /// Blends the outputs of the four corner tables around (g, d), using the bracket keys from
        /// findInterpolationLocs. Each corner's weight is the log-space diagonal of the box minus
        /// that corner's distance to (g, d), so nearer corners count more. The weighted mean is
        /// rounded by adding 0.5 before truncating.
        /// </summary>
        private ushort psi2us(ushort psi, int g, int d, int g0, int g2, int d0, int d2)
        {
            // When both brackets collapse to one key, the point sits exactly on a grid node and
            // only that single table is used.
            if (g0 == g2 && d0 == d2)
                return getCalibratedPressure(m_calStore[m_delayIdx[g0], m_gainIdx[d0]], psi);

            ushort qrPsi = getCalibratedPressure(m_calStore[m_delayIdx[g0], m_gainIdx[d0]], psi);
            ushort qsPsi = getCalibratedPressure(m_calStore[m_delayIdx[g0], m_gainIdx[d2]], psi);
            ushort rrPsi = getCalibratedPressure(m_calStore[m_delayIdx[g2], m_gainIdx[d0]], psi);
            ushort rsPsi = getCalibratedPressure(m_calStore[m_delayIdx[g2], m_gainIdx[d2]], psi);

            // Example: for the box (4,2) to (8,4) and the point (4,2), weight ≈ 0.98, qr ≈ 0.98,
            // qs and sr ≈ 0.29 and ss = 0, so the (g0, d0) table gets about 63% of the total.
            double weight = getLogMag(g0, d0, g2, d2);
            double qr = weight - getLogMag(g0, d0, g, d);
            double qs = weight - getLogMag(g0, d2, g, d);
            double sr = weight - getLogMag(g2, d0, g, d);
            double ss = weight - getLogMag(g2, d2, g, d);
            double tot = qr + qs + sr + ss;

            return (ushort)((qrPsi * qr + qsPsi * qs + rrPsi * sr + rsPsi * ss) / tot + 0.5);
        }

        /// <summary>
        /// Finds its own bracketing keys with the same walk as findInterpolationLocs, then blends
        /// in the same way; Q, R, S and T are the corners (low, low), (low, high), (high, low) and
        /// (high, high) in delay and gain.
        /// </summary>
        private ushort psi2us(ushort psi, int g, int d)
        {
            int minG = 0;
            int minD = 0;
            int g3;
            int d3;
            IEnumerator<int> e;
            e = m_delayIdx.Keys.GetEnumerator();
            e.MoveNext();
            minG = e.Current;
            // A g above the largest delay key exhausts the enumerator and throws
            // ArgumentOutOfRangeException.
            while (e.Current < g)
            {
                minG = e.Current;
                if (!e.MoveNext())
                    throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(1965464318)
                        + g + ResourceStrings.LookupString(1965464277));
            }
            
            if(e.Current == g) 
                minG = e.Current;
            g3 = e.Current;


            e = m_gainIdx.Keys.GetEnumerator();
            e.MoveNext();
            minD = e.Current;
            while (e.Current < d)
            {
                minD = e.Current;
                if (!e.MoveNext())
                    throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(1965464226)
                        + d + ResourceStrings.LookupString(1965464277));
            }
            if (e.Current == d)
                minD = e.Current;
            d3 = e.Current;

            if (minG == g3 && minD == d3)
                return getCalibratedPressure(m_calStore[m_delayIdx[minG], m_gainIdx[minD]], psi);

            ushort Q = getCalibratedPressure(m_calStore[m_delayIdx[minG], m_gainIdx[minD]], psi);
            ushort R = getCalibratedPressure(m_calStore[m_delayIdx[minG], m_gainIdx[d3]], psi);
            ushort S = getCalibratedPressure(m_calStore[m_delayIdx[g3], m_gainIdx[minD]], psi);
            ushort T = getCalibratedPressure(m_calStore[m_delayIdx[g3], m_gainIdx[d3]], psi);

            double Z = getLogMag(minG, minD, g3, d3);
            double u1 = Z - getLogMag(minG, minD, g, d);
            double u2 = Z - getLogMag(minG, d3, g, d);
            double v1 = Z - getLogMag(g3, minD, g, d);
            double v2 = Z - getLogMag(g3, d3, g, d);
            double tot = u1 + u2 + v1 + v2;

            return (ushort)((Q * u1 + R * u2 + S * v1 + T * v2) / tot + 0.5);
        }

        /// <summary>
        /// Calibrates the given DataFrame with the calibration found at its
        /// Delay and Gain (as indices aligned with the DelayIdx
        /// and GainIdx properties).
        /// </summary>
        /// <param name="frm">DataFrame for use in calibrating the object</param>
        /// <exception cref="System.ArgumentOutOfRangeException">When the Delay
        /// or Gain of the DataFrame is not present in the calibration object's
        /// max and min values.
        /// </exception>
        /// <exception cref="MxWrongUnitsException">When the given frame is not
        /// in corrected uS units.</exception>
        public void calibrate(IDataFrame frm)
        {
            // The value read from Gain is bracketed against the delay-index keys, and the value
            // read from Delay against the gain-index keys.
            int g = frm.Gain;
            int d = frm.Delay;

            // The cast requires a PixelFrame; any other IDataFrame throws InvalidCastException
            // before the units are checked.
            if (((PixelFrame)frm).Units != BrisaVoDataUnits.CorrecteduS)
				throw new MxWrongUnitsException(ResourceStrings.LookupString(1965464248));

            int g1, d1, g2, d2;
            // The brackets are found once per frame, because every pixel shares the same two
            // settings.
            findInterpolationLocs(g, d, out g1, out g2, out d1, out d2);
            // Pixel values are read from this copy while frm is overwritten.
            IDataFrame tmp = ((PixelFrame)frm).Clone();

            for (int r = 0; r < frm.Height; r++)
            {
                // Each stored value is divided by the frame scale and truncated to ushort before
                // the table lookup. The frame scale and units are replaced only after the loop,
                // because the input scale is needed here.
                for (int c = 0; c < frm.Width; c++)
                {
                    ((PixelFrame)frm).setData(c, r, (ushort)(
                        psi2us((ushort)(tmp.getData(c, r) / tmp.Scale), g, d, g1, g2, d1, d2) + 0.5));
                }
            }
				
            //Period of 1 is assumed.
            ((PixelFrame)frm).SetScale(m_scale);
            ((PixelFrame)frm).SetUnits(BrisaVoDataUnits.uS);
        }

        /// <summary>
        /// Walks the sorted keys up to the first key not below the target. findG and findD receive
        /// the last key below the target, or the target itself on an exact match; lowG and lowD
        /// receive that first key not below it. With keys 1, 2, 4, 8: g=5 gives 4 and 8, g=4 gives
        /// 4 and 4, and g=0 gives 1 and 1, so values under the smallest key clamp to it. A value
        /// above the largest key throws ArgumentOutOfRangeException.
        /// </summary>
        private void findInterpolationLocs(int g, int d, out int findG, out int lowG, out int findD, out int lowD)
        {
            IEnumerator<int> e = m_delayIdx.Keys.GetEnumerator();
            e.MoveNext();
            findG = e.Current;
            while (e.Current < g)
            {
                findG = e.Current;
                if (!e.MoveNext())
					throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(1965464318)
						+ g + ResourceStrings.LookupString(1965464277));
            }
            if (e.Current == g)
                findG = e.Current;
            lowG = e.Current;

            e = m_gainIdx.Keys.GetEnumerator();
            e.MoveNext();
            findD = e.Current;
            while (e.Current < d)
            {
                findD = e.Current;
                if (!e.MoveNext())
					throw new ArgumentOutOfRangeException(ResourceStrings.LookupString(1965464226)
						+ d + ResourceStrings.LookupString(1965464277));
            }
            if (e.Current == d)
                findD = e.Current;
            lowD = e.Current;
        }

        /// <summary>
        /// Euclidean distance between two (g, d) points after taking logarithms, so equal ratios
        /// count equally: (4,2) to (8,2) gives |ln 0.5| ≈ 0.693, as does (1,2) to (2,2). A zero key
        /// gives an infinite or NaN distance.
        /// </summary>
        private double getLogMag(int g1, int d1, int g2, int d2)
        {
            double gMag = Math.Log((double)g1 / g2);
            double dMag = Math.Log((double)d1 / d2);
            return Math.Sqrt(gMag * gMag + dMag * dMag);
        }

        /// <summary>
        /// Interpolates column 1 linearly between the two rows whose column 0 values bracket the
        /// input. Example: rows (100, 10) and (200, 30) with input 150 give 10 + 20·50/100 = 20. An
        /// exact match, or an input above the last row, returns that row's column 1 directly.
        /// </summary>
        private ushort getCalibratedPressure(ushort[,] calStore, ushort deltaus)
        {
            int i1 = 0;
            int i2 = 0;

            i2 = getInterpolationIndex(calStore, deltaus);

            if (calStore[i2, 0] > deltaus)
                i1 = i2 - 1;
            else
                i1 = i2;

            if (i1 == i2)
                return calStore[i1, 1];

            double psi1 = calStore[i1, 0];
            double psi2 = calStore[i2, 0];
            double deltaus1 = calStore[i1, 1];
            double deltaus2 = calStore[i2, 1];

            // The cast back to ushort truncates the result instead of rounding it.
            return (ushort)(deltaus1 + (deltaus2 - deltaus1) * (deltaus - psi1) / (psi2 - psi1));
        }

        /// <summary>
        /// Binary search over column 0, which must be in ascending order. It returns the index of
        /// an exact match, otherwise the upper index of the last adjacent pair. Example with column
        /// 0 = 0, 100, 200, 300 and input 150: midpoint 1 raises minIdx to 1, midpoint 2 lowers
        /// maxIdx to 2, and 2 is returned.
        /// </summary>
        private int getInterpolationIndex(ushort[,] calStore, ushort findPsi)
        {
            int minIdx = 0;
            int maxIdx = calStore.GetLength(0) - 1;
            int midIdx;

            do
            {
                midIdx = (minIdx + maxIdx) / 2;
                if (findPsi < calStore[midIdx, 0])
                    maxIdx = midIdx;
                else if (findPsi > calStore[midIdx, 0])
                    minIdx = midIdx;
                else
                    return midIdx;
            } while (maxIdx - minIdx > 1);

            // Index 0 is never a midpoint once the range narrows to 0..1, so an exact match on the
            // first row is caught here.
            return findPsi != calStore[minIdx, 0] ? maxIdx : minIdx;
        }

        /// <summary>
        /// Scale and name are written for every type; the index and table entries are written only
        /// for Binary or Xml, so any other type stores just those two values.
        /// </summary>
        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
			info.AddValue(ResourceStrings.LookupString(1965464096), m_scale);
			info.AddValue(ResourceStrings.LookupString(1965463670), m_name);

            switch (type)
            {
                case MxSerializationType.Binary:
                    getBinaryData(info);
                    break;
                case MxSerializationType.Xml:
                    getXmlData(info);
                    break;
            }
        }

        /// <summary>
        /// In the text form, each index becomes a comma-separated key list with the trailing comma
        /// removed, and the table becomes one formatted line per row of every cell.
        /// </summary>
        private void getXmlData(MxSerializationInfo info)
        {
            StringBuilder delayIdx = new StringBuilder();
            foreach (int g in m_delayIdx.Keys)
                delayIdx.Append(g).Append(',');
            delayIdx.Remove(delayIdx.Length - 1, 1);
			info.AddValue(ResourceStrings.LookupString(1965464169), delayIdx.ToString());

            StringBuilder gainIdx = new StringBuilder();
            foreach (int d in m_gainIdx.Keys)
                gainIdx.Append(d).Append(',');
            gainIdx.Remove(gainIdx.Length - 1, 1);
			info.AddValue(ResourceStrings.LookupString(1965464191), gainIdx.ToString());

            StringBuilder m_delta_uSIdx = new StringBuilder();
            foreach (int us in this.m_delta_uSIdx.Keys)
                m_delta_uSIdx.Append(us / 100.0).Append(',');
            m_delta_uSIdx.Remove(m_delta_uSIdx.Length - 1, 1);
			info.AddValue(ResourceStrings.LookupString(1965464140), m_delta_uSIdx.ToString());

			info.AddValue(ResourceStrings.LookupString(1965464217), ResourceStrings.LookupString(1965464438));

			// The line count assumes that every cell has as many rows as cell [0,0].
			string[] lines = new string[m_calStore.GetLength(0) * m_calStore.GetLength(1) * m_calStore[0, 0].GetLength(0)];
			int lineNum = 0;

            for (int g = 0; g < m_calStore.GetLength(0); g++)
            {
                for (int d = 0; d < m_calStore.GetLength(1); d++)
                {
                    for (int i = 0; i < m_calStore[g, d].GetLength(0); i++)
                    {
						// Cell positions are turned back into keys through Keys[g] and Keys[d], so
						// this relies on each key's sorted position matching its stored index; the
						// column 1 value is divided by m_scale.
						lines[lineNum++] = String.Format(ResourceStrings.LookupString(1965464398), 
							m_delayIdx.Keys[g], m_gainIdx.Keys[d], m_calStore[g, d][i, 0], m_calStore[g, d][i, 1] / m_scale);
                    }
                }
            }
			info.AddValue(ResourceStrings.LookupString(1965464144), lines);
        }

        private void getBinaryData(MxSerializationInfo info)
        {
            // Keys are copied in ascending order, so on reload the constructor gives each key its
            // sorted position as its index.
            int[] delayIdx = new int[m_delayIdx.Count];
            for (int i = 0; i < delayIdx.Length; i++)
                delayIdx[i] = m_delayIdx.Keys[i];

            int[] gainIdx = new int[m_gainIdx.Count];
            for (int i = 0; i < gainIdx.Length; i++)
                gainIdx[i] = m_gainIdx.Keys[i];

            int[] deltaUSIdx = new int[this.m_delta_uSIdx.Count];
            for (int i = 0; i < deltaUSIdx.Length; i++)
                deltaUSIdx[i] = this.m_delta_uSIdx.Keys[i];

			info.AddValue(ResourceStrings.LookupString(1965464169), delayIdx);
			info.AddValue(ResourceStrings.LookupString(1965464191), gainIdx);
			// The key used here is the one the constructor reads delta values under.
			info.AddValue(ResourceStrings.LookupString(1965464140), deltaUSIdx);

            // Every cell is packed, using the dimensions of cell [0,0], into the 4-D shape that
            // the deserializing constructor tries first.
            ushort[,,,] modified = new ushort[m_calStore.GetLength(0), m_calStore.GetLength(1), m_calStore[0, 0].GetLength(0), m_calStore[0, 0].GetLength(1)];

            for (int g = 0; g < m_calStore.GetLength(0); g++)
            {
                for (int g2 = 0; g2 < m_calStore.GetLength(1); g2++)
                {
                    for (int d = 0; d < m_calStore[g, g2].GetLength(0); d++)
                    {
                        for (int pr = 0; pr < m_calStore[g, g2].GetLength(1); pr++)
                        {
                            modified[g, g2, d, pr] = m_calStore[g, g2][d, pr];
                        }
                    }
                }
            }

			info.AddValue(ResourceStrings.LookupString(1965464144), modified);
        }
    }
}
