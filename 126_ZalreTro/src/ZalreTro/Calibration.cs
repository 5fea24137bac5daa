using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace ZalreTro
{
    /// <summary>
    /// Serializable indication of a collection of BrisaVo conversion tables.  This calibration
    /// class is derived from several and allows for multiple sensors to contribute to the overall
    /// calibration.  You are encouraged to serialize or otherwise store these objects for faster
    /// startup/shutdown.
    /// </summary>
    [ClassId("CB4A50AC-1AE4-4892-80AE-9A7FD5C8A3EA")]
    [SerializationVersion(1)]
    public class Calibration : IBrisaVoCalibration, IMxSerializable
    {
        /// <summary>
        /// Both stores are per sensel, indexed by y * width + x; a null entry means no component
        /// covers that sensel.
        /// </summary>
        private ushort[][] m_calStore_psi;
        private ushort[][] m_calStore_uS;
        /// <summary>
        /// Per-sensel highest input value seen by getUs2Psi so far; it changes how later values at
        /// that sensel are mapped.
        /// </summary>
        private ushort[] m_psi2us_desired_uSs;
        private Size m_calSize;
        private bool m_isInitialized = false;
        private IFrameProcessor m_processor;
        private List<PressureCalibration> m_subCals;
        private List<Point> m_locations;
        private BoolFrame m_wf;
        private BoolFrame m_cm;
        private DateTime m_date;
        private string m_description;

        internal IFrameProcessor GetProcessor()
        {
            // Always null, so every branch that uses a processor falls through to the
            // per-component processors.
            return null;
        }

        internal void SetProcessor(IFrameProcessor value)
        {
            throw new NotSupportedException();
        }

        internal IList<PressureCalibration> GetComponents()
        {
            return m_subCals;
        }

        /// <summary>
        /// Creates an empty Calibration object with the given dimensions.  The dimensions
        /// are given to initial wind-fill and cleanup arrays.  They need not be precise, but must
        /// be equal or greater in both dimensions as required by the sensor for which this calibration
        /// object will be used.
        /// </summary>
        /// <param name="calSize">System.Drawing.Size object indicating the dimensions of
        /// the calibration.</param>
        public Calibration(Size calSize)
        {
            m_subCals = new List<PressureCalibration>();
            m_locations = new List<Point>();

            m_calSize = calSize;
            m_calStore_psi = new ushort[calSize.Width * calSize.Height][];
            m_calStore_uS = new ushort[calSize.Width * calSize.Height][];

            // Called while m_subCals is still empty, so only the mask fields are cleared.
            SetUsMap(null);
            SetPsiMap(null);
        }

        /// <summary>
        /// Loads a Calibration object out of the given object data.
        /// </summary>
        /// <param name="info">An object data object containing the calibration's data</param>
        protected Calibration(MxSerializationInfo info, MxSerializationType type)
        {
            IBrisaVoCalibration[] subs = (IBrisaVoCalibration[])info.GetValue(ResourceStrings.LookupString(1965464363));
            m_subCals = new List<PressureCalibration>();
            foreach(IBrisaVoCalibration sub in subs)
                m_subCals.Add((PressureCalibration)sub);

            m_locations = new List<Point>((Point[])info.GetValue(ResourceStrings.LookupString(1965464324)));
            m_calSize = (Size)info.GetValue(ResourceStrings.LookupString(1965464340));
            
            //Read out window fill array
            SetUsMap(info.ContainsName(ResourceStrings.LookupString(1965464346))
                ? (BoolFrame)info.GetValue(ResourceStrings.LookupString(1965464346))
                : null);

            //Read out cleanup array
            SetPsiMap(info.ContainsName(ResourceStrings.LookupString(1965464555))
                ? (BoolFrame)info.GetValue(ResourceStrings.LookupString(1965464555))
                : null);

            // Stores are created empty here and only filled by initialize.
            m_calStore_psi = new ushort[m_calSize.Width * m_calSize.Height][];
            m_calStore_uS = new ushort[m_calSize.Width * m_calSize.Height][];
        }

        /// <summary>
        /// Creates a deep copy of the given calibration object
        /// </summary>
        /// <param name="cal">The Calibration object to clone</param>
        protected Calibration(Calibration cal)
            : this(cal.m_calSize)
        {
            if (cal.GetUsMap() != null)
            {
                SetUsMap(new BoolFrame(cal.GetUsMap().GetWidth(), cal.GetUsMap().GetHeight()));
                GetUsMap().CopyFrom(cal.GetUsMap());
            }
            else
                SetUsMap(null);

            if (cal.GetPsiMap() != null)
            {
                SetPsiMap(new BoolFrame(cal.GetPsiMap().GetWidth(), cal.GetPsiMap().GetHeight()));
                GetPsiMap().CopyFrom(cal.GetPsiMap());
            }
            else
                SetPsiMap(null);

            for (int i = 0; i < cal.m_subCals.Count; i++)
            {
                m_subCals.Add((PressureCalibration)cal.m_subCals[i].CloneCalibration());
                m_locations.Add(cal.m_locations[i]);
            }
        }
        
        /// <summary>
        /// Gets the locations, relative to the master calibration object, of the sensors
        /// that make up this calibration object
        /// </summary>
        public IList<Point> Locations
        {
            get { return m_locations; }
        }

        /// <summary>
        /// Returns a new calibration object that is the result of this calibration with the
        /// given calibration object contained at the given point (top left has the coordinates
        /// of the opposite corner from the origin).
        /// </summary>
        /// <param name="cal">The calibration to contain in this one</param>
        /// <param name="p">Top left corner of containing calibration</param>
        /// <returns>A new calibration object representing the current behavior of the calibration</returns>
        public Calibration addCalibration(IBrisaVoCalibration cal, Point p)
        {
            // Throws when the component overflows in height or width.
            if (p.Y + cal.Size.Height > Size.Height || p.X + cal.Size.Width > Size.Width)
                throw new IncompatibleCalibrationException(
						String.Format(ResourceStrings.LookupString(1965464570),
							cal.Size.Width, cal.Size.Height, p.X, p.Y));

            // The check runs once at least one component exists.
            if (m_subCals.Count > 0 && m_subCals[0].CalibratedUnits != cal.CalibratedUnits)
                throw new IncompatibleCalibrationException(ResourceStrings.LookupString(1965464459));
            
            // The result is a deep copy of this calibration plus the new components; this object
            // is left unchanged. Added components are shared, not cloned.
            Calibration cal2 = new Calibration(this);
            if (cal is PressureCalibration)
            {
                cal2.m_subCals.Add((PressureCalibration)cal);
                cal2.m_locations.Add(p);
                cal2.InitializeCleanupWindFill((PressureCalibration)cal, p);
            }
            else if (cal is Calibration)
            {
                Calibration c = (Calibration)cal;
                for (int i = 0; i < c.GetComponents().Count; i++)
                {
                    PressureCalibration thisCal = c.GetComponents()[i];
                    Point offsetLoc = c.Locations[i];
                    // Nested component offsets are relative to the added calibration, so they are
                    // shifted by p into this one's coordinates.
                    Point calPoint = new Point(offsetLoc.X + p.X, offsetLoc.Y + p.Y);
                    cal2.m_subCals.Add(thisCal);
                    cal2.m_locations.Add(calPoint);

                    cal2.InitializeCleanupWindFill(thisCal, calPoint);
                }
            }
            return cal2;
        }

        /// <summary>
        /// Copies each component's masks into the combined masks at its offset; overlapping
        /// components overwrite earlier ones, so the last one added wins.
        /// </summary>
        private void InitializeCleanupWindFill(PressureCalibration cal, Point p)
        {
            if (cal.GetClearMask() != null)
            {
                if (m_wf == null)
                    m_wf = new BoolFrame(Size.Width, Size.Height);

                for (int x = 0; x < cal.Size.Width; x++)
                {
                    for (int y = 0; y < cal.Size.Height; y++)
                    {
                        m_wf.SetPixel(x + p.X, y + p.Y, cal.GetClearMask().GetPixel(x, y));
                    }
                }
            }

            if (cal.GetSaturationMask() != null)
            {
                if (m_cm == null)
                    m_cm = new BoolFrame(Size.Width, Size.Height);

                for (int x = 0; x < cal.Size.Width; x++)
                {
                    for (int y = 0; y < cal.Size.Height; y++)
                    {
                        m_cm.SetPixel(x + p.X, y + p.Y, cal.GetSaturationMask().GetPixel(x,y) );
                    }
                }
            }
        }

        private void InitializeFrameData(PressureCalibration cal, Point p)
        {
            Rectangle r = new Rectangle(p, cal.Size);
            for (int x = r.X; x < r.Right; x++)
            {
                for (int y = r.Y; y < r.Bottom; y++)
                {
                    InitializeFrameContaining(new Point(x, y));
                }
            }
        }

        /// <summary>
        /// Averages lookup rows from components that overlap one sensel, element by element;
        /// positions past a shorter row are averaged over the rows that reach them. Example: rows
        /// {10, 20} and {30} give {20, 20}.
        /// </summary>
        private ushort[] ConsolidateStore(List<ushort[]> data)
        {
            // A single row is returned as-is and is shared with the component, not copied.
            if (data.Count == 1)
                return data[0];

            int maxLen = 0;
            for (int i = 0; i < data.Count; i++)
                if (data[i].Length > maxLen)
                    maxLen = data[i].Length;

            // Rows that are all empty yield null, so the sensel is treated as uncalibrated.
            if (maxLen == 0)
                return null;

            ushort[] newData = new ushort[maxLen];

            for (int x = 0; x < maxLen; x++)
            {
                int weightSum = 0;
                int sum = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (x < data[i].Length)
                    {
                        sum += data[i][x];
                        weightSum++;
                    }
                }

                // Rounds to nearest; weightSum is never zero since x is below the longest row's
                // length.
                newData[x] = (ushort)(((double)sum / weightSum) + 0.5);
            }
            
            return newData;
        }

        private bool HasIntersection(IBrisaVoCalibration cal, Point p, Point test)
        {
            Rectangle thisBound = new Rectangle(p, cal.Size);
            return test.X >= thisBound.Left && test.X < thisBound.Right && test.Y >= thisBound.Top &&
                test.Y < thisBound.Bottom;
        }

        public override string ToString()
        {
			StringBuilder sb = new StringBuilder(1024);
			for (int i = 0; i < m_subCals.Count; i++)
				sb.AppendFormat(ResourceStrings.LookupString(1965464615), m_subCals[i].Name, m_locations[i].ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Loads a calibration from the give file name.
        /// </summary>
        /// <param name="filename">A valid file name to load a calibration from</param>
        /// <returns>A valid Calibration object, if possible</returns>
        /// <exception cref="System.NotSupportedException">Thrown if the file does not
        /// contain a calibration object</exception>
        public static Calibration loadFromFile(string filename)
        {
            using (Stream s = File.OpenRead(filename))
                return loadFromFile(s);
        }

        public static Calibration loadFromFile(Stream stream)
        {
            // Accepts either a combined calibration or a single component, which is wrapped at the
            // origin.
            object val = new BinarySerializer().Deserialize(stream);

            if (val is Calibration)
            {
                return (Calibration)val;
            }
            else if(val is PressureCalibration)
            {
                PressureCalibration cal = (PressureCalibration)val;
                Calibration calNew = new Calibration(cal.Size);
                return calNew.addCalibration(cal, new Point(0, 0));
            } 
            else
                throw new NotSupportedException(ResourceStrings.LookupString(1965464625) + val.GetType());
        }

        /// <summary>
        /// Collects, from every component covering p, the lookup row at p's position local to that
        /// component; null rows are skipped.
        /// </summary>
        private List<ushort[]> GetCalStoreContaining(Point p, bool isPsi)
        {
            List<ushort[]> calStore = new List<ushort[]>();
            for (int i = 0; i < m_subCals.Count; i++)
            {
                PressureCalibration cal = m_subCals[i];
                Point loc = m_locations[i];

                if (HasIntersection(cal, loc, p))
                {
                    ushort[] pr = cal.GetLookupRow(p.X - loc.X, p.Y - loc.Y, isPsi);
                    if(pr != null )
                        calStore.Add(pr);
                }
            }

            return calStore;
        }


        private void InitializeFrameContaining(Point p)
        {
            List<ushort[]> allCalStores = GetCalStoreContaining(p, true);
            m_calStore_psi[p.Y * Size.Width + p.X] = allCalStores.Count > 0 ? ConsolidateStore(allCalStores) : null;

            List<ushort[]> allUSCalStores = GetCalStoreContaining(p, false);
            m_calStore_uS[p.Y * Size.Width + p.X] = allUSCalStores.Count > 0 ? ConsolidateStore(allUSCalStores) : null;

        }
       
        /// <summary>
        /// Initializes the calibration with all the information that must be on hand for a full explanation
        /// of the workings of this calibration object.  This includes ulitimately cache-consuming information,
        /// so call this method only once all child calibration objects have been loaded.  This method is
        /// automatically called from the calibrate(DataFrame) method, and if all calibration objects
        /// have been loaded at the time the first frame is calibrated, it will not be necessary to explicitly call
        /// initialize.
        /// </summary>
        /// <returns>An error code greater than or equal to zero if the Calibration object</returns>
        public int initialize()
        {
            // Later addCalibration results are new objects, so this flag never blocks components
            // added through it.
            if (m_isInitialized)
                return 0;

            // Starts at zero for every sensel, so the first value seen at each sensel takes the
            // direct-lookup branch.
            m_psi2us_desired_uSs = new ushort[Size.Width * Size.Height];

            for (int x = 0; x < m_calSize.Width; x++)
            {
                for (int y = 0; y < m_calSize.Height; y++)
                {
                    InitializeFrameContaining(new Point(x, y));
                }
            }
            // Rebuilds the combined masks from the components, which also covers calibrations
            // loaded from stream data.
            for (int i = 0; i < m_subCals.Count; i++)
                InitializeCleanupWindFill(m_subCals[i], m_locations[i]);

            if (GetProcessor() != null)
                GetProcessor().Configure(new SampleProvider(getPsi2Us), Size);

            m_isInitialized = true;

            return 0;
        }

        /// <summary>
        /// Returns the pressure associated with the given delta-uS value.
        /// </summary>
        /// <param name="x">Column of the sensel</param>
        /// <param name="y">Row of the sensel</param>
        /// <param name="uS">Delta-uS of inspection</param>
        /// <returns>Pressure associated with given delta-uS</returns>
        public ushort getUs2Psi(int x, int y, ushort uS)
        {
            // x and y must lie within Size; the index is not range-checked.
            int idx = y * Size.Width + x;
            ushort[] calPsi = m_calStore_uS[idx];
            ushort[] calUs = m_calStore_psi[idx];

            // Sensels no component covers return zero.
            if (calPsi == null && m_calStore_psi[idx] == null)
                return 0;

            // Only one store present: the input value itself is used as the index, clamped into
            // the row.
            if (calPsi == null)
                return calUs[Math.Max(0, Math.Min(uS, calUs.GetLength(0)-1))];

            if (calUs == null)
                return calPsi[Math.Max(0, Math.Min(uS, calPsi.GetLength(0)-1))];


            // get start index of the curve
            if (m_psi2us_desired_uSs[y * Size.Width + x] <= uS)
            {
                m_psi2us_desired_uSs[y * Size.Width + x] = uS;
                return calUs[Math.Max(0, Math.Min(uS, calUs.Length - 1))];
            }

            if (m_psi2us_desired_uSs[idx] < uS)
                m_psi2us_desired_uSs[idx] = uS;

            ushort rawPsi = calPsi[Math.Max(0, Math.Min(uS, calPsi.GetLength(0)-1))];

            if (rawPsi == 0)
                return 0;

            int mPsiUsAtTestLocation = m_psi2us_desired_uSs[idx];

            if (uS >= calUs.Length)
                return calUs[calUs.Length - 1];

            // Rescales the input against the sensel's high mark. Example: 50 with a high mark of
            // 100 and a 201-entry row gives index 100.
            int mappedPsiIdx = (int)((uS * (calUs.Length - 1)) / mPsiUsAtTestLocation + 0.5);

            ushort minuS2 = calPsi[Math.Max(0, Math.Min(mappedPsiIdx, calPsi.Length - 1))];

            // Integer arithmetic: the product is truncated on division by the last psi entry,
            // which must be non-zero.
            ushort uS2 = (ushort)((calUs[Math.Max(0, Math.Min(mPsiUsAtTestLocation, calUs.Length - 1))] * minuS2) / calPsi[calPsi.Length - 1]);
            return uS2;
        }

        /// <summary>
        /// Get the data value which corresponds to the given pressure (PSI) at the
        /// given sensel.
        /// </summary>
        /// <param name="x">Column of the sensel</param>
        /// <param name="y">Row of the sensel</param>
        /// <param name="psi">Pressure in PSI</param>
        /// <returns>Calibrated MXResponse uS value</returns>
       public ushort getPsi2Us(int x, int y, double psi)
        {
            // Pressures are held in hundredths, so 1.5 becomes 150.
            psi = psi * 100.0;
            if (m_calStore_uS[y * Size.Width + x] == null)
            {
                if (m_calStore_psi[y * Size.Width + x] == null)
                    return 0;
            }

            ushort[] thisStore = m_calStore_psi[y * Size.Width + x] == null ? m_calStore_uS[y * Size.Width + x] : m_calStore_psi[y * Size.Width + x];

            // The row is scanned for the first pair stepping across psi, down or up, and the index
            // is returned as the code; with no match the last index is returned.
            for (int i = 0; i < thisStore.Length-1; i++)
            {

                if ((thisStore[i]>=psi && thisStore[i + 1]<=psi) || (thisStore[i]<=psi && thisStore[i + 1]>=psi))
                {
                    return (ushort)i;
                }
            }
            return (ushort)(thisStore.Length - 1);
        }

        /// <summary>
        /// Applies the calibration to the given data frame.  If the data frame is not
        /// in mx frame units or has not been read yet, an exception will be thrown.
        /// </summary>
        /// <param name="frm">Frame containing data for calibration</param>
        public void calibrate(IDataFrame frm)
        {
            calibrate(frm, new Point(0,0));
        }

        public void calibrate(IDataFrame frm, Point loc)
        {
            if (!m_isInitialized)
                initialize();

            PixelFrame d = (PixelFrame)frm;

            // The frame's pixels map to sensels offset by loc in this calibration's coordinates,
            // and the frame must fit inside Size.
            for (int y = 0; y < frm.Height; y++)
            {
                for (int x = 0; x < frm.Width; x++)
                {
                    d.setData(x, y, getUs2Psi(loc.X + x, loc.Y + y, d.getData(x,y)));
                }
            }

            if (GetProcessor() != null)
            {
                GetProcessor().Process(frm);
            }
			else
			{
				// Each component's processor is configured lazily on first use and applied at that
				// component's offset.
				for (int i = 0; i < GetComponents().Count; i++)
				{
					if (GetComponents()[i].GetProcessor() != null)
					{
						if (!GetComponents()[i].GetProcessor().IsConfigured())
							GetComponents()[i].GetProcessor().Configure(new SampleProvider(GetComponents()[i].GetCodeForPressure), GetComponents()[i].Size);

						GetComponents()[i].GetProcessor().ProcessAt(d, m_locations[i]);
					}
				}
			}
            if (GetUsMap() != null)
            {
                d.SmoothMasked(GetUsMap());
            }

            //Period of 1 is assumed
            d.SetScale(100.0);
            d.SetUnits(PressureCalibration.ToDataUnits(CalibratedUnits));
        }

        public void clearHistory()
        {
        }

        public void addHistoricFrame(IDataFrame frm)
        {
        }

        /// <summary>
        /// Returns -1 when there are no components or they disagree.
        /// </summary>
        public int CalibratedGain
        {
            get 
            { 
                if(m_subCals == null || m_subCals.Count == 0)
                    return -1;
                
                int g = m_subCals[0].CalibratedGain;
                for (int i = 1; i < m_subCals.Count; i++)
                {
                    if (m_subCals[i].CalibratedGain != g)
                        return -1;
                }

                return g;
            }
        }

        public int CalibratedBytesPerSensel
        {
            get { return 2; }
        }

        public int CalibratedDelay
        {
            get 
			{ 
                if(m_subCals == null || m_subCals.Count == 0)
                    return -1;
                
                int d = m_subCals[0].CalibratedDelay;
                for (int i = 1; i < m_subCals.Count; i++)
                {
                    if (m_subCals[i].CalibratedDelay != d)
                        return -1;
                }

                return d;
            }
        }

        public Size Size
        {
            get { return m_calSize; }
        }

        public BrisaVoPressureUnits CalibratedUnits
        {
            get { return BrisaVoPressureUnits.PSI; }
        }

		public double CalibratedMaxPressure
        {
			get {
                double maxPsi = 0;
                foreach (PressureCalibration cal in m_subCals)
                {
                    if (cal.CalibratedMaxPressure > maxPsi)
                        maxPsi = cal.CalibratedMaxPressure;
                }
                return maxPsi;
			}
        }

		public double CalibratedMinPressure
		{
			get { return 0.0; }
		}

        public DateTime CalibrationDate
        {
            get { return m_date; }
        }

        private void SetCalibrationDate(DateTime value)
        {
            m_date = value;
        }

        public string Description
        {
			get { return m_description; }
			set { m_description = value; } 
        }

        public string CalibrationType
        {
			get { return null; } 
        }

        public string CalibrationVersion
        {
			get { return null; } 
        }


		public string Name
		{
			get {
				switch (m_subCals.Count) {
					case 0:
						return String.Empty;
					case 1:
                        return m_subCals[0].Name;
					default:
						return ResourceStrings.LookupString(1965464601);
				}
			}
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Retrieve another object with the same calibration as this object
		/// </summary>
		/// <returns></returns>
		public IBrisaVoCalibration CloneCalibration()
		{
			return new Calibration(this);
		}
        /// <summary>
        /// Gets the window fill map.  These are the coordinates which are bad on a sensor --
        /// they will not be calibrated if the calibration contains a windFill object.
        /// </summary>
        internal BoolFrame GetUsMap()
        {
            return m_wf;
        }

        /// <summary>
        /// Setting the combined map also pushes the cropped part to each component, skipping
        /// components whose crop is empty; the map must match Size exactly.
        /// </summary>
        internal void SetUsMap(BoolFrame value)
        {
            if (value == null)
            {
                foreach (PressureCalibration subCal in GetComponents())
                    subCal.SetClearMask(null);
                m_wf = null;
                return;
            }

            if (value.GetWidth() != Size.Width || value.GetHeight() != Size.Height)
                throw new MxWrongFrameSizeException(ResourceStrings.LookupString(1965464817));

            m_wf = value;
            for (int i = 0; i < GetComponents().Count; i++)
            {
                BoolFrame map = value.Crop(Locations[i], GetComponents()[i].Size);
                if(!map.IsEmpty())
                    GetComponents()[i].SetClearMask(map);    
            }
        }

        /// <summary>
        /// Gets the cleanup maps associated with this MXSensor
        /// </summary>
        internal BoolFrame GetPsiMap()
        {
            return m_cm;
        }

        /// <summary>
        /// Same rules as SetUsMap, for the saturation masks.
        /// </summary>
        internal void SetPsiMap(BoolFrame value)
        {
			if (value == null)
			{
				foreach (PressureCalibration subCal in GetComponents())
					subCal.SetSaturationMask(null);
				m_cm = null;
				return; 
			}

			if (value.GetWidth() != Size.Width || value.GetHeight() != Size.Height)
				throw new MxWrongFrameSizeException(ResourceStrings.LookupString(1965464817));

			m_cm = value;
			for (int i = 0; i < GetComponents().Count; i++)
			{
				BoolFrame map = value.Crop(Locations[i], GetComponents()[i].Size);
				if(!map.IsEmpty())
					GetComponents()[i].SetSaturationMask(map);  
			}
        }

        //GetObjectData-related functionality
        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            IBrisaVoCalibration[] subCals = new IBrisaVoCalibration[m_subCals.Count];
            for (int i = 0; i < m_subCals.Count; i++)
                subCals[i] = m_subCals[i];

            info.AddValue(ResourceStrings.LookupString(1965464363), subCals);
            info.AddValue(ResourceStrings.LookupString(1965464324), m_locations.ToArray());
            info.AddValue(ResourceStrings.LookupString(1965464340), m_calSize);
            // Name is written but the serialization constructor does not read it back; it is
            // always derived from the components.
            info.AddValue(ResourceStrings.LookupString(1965463670),  Name);
            info.AddValue(ResourceStrings.LookupString(1965464346), GetUsMap());
            info.AddValue(ResourceStrings.LookupString(1965464555), GetPsiMap());
        }
	}
}
