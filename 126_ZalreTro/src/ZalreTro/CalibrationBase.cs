using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Drawing;
using System.IO;

namespace ZalreTro {
    /// <summary>
    /// The basic implementation of the <see cref="IBrisaVoCalibration"/> interface.
    /// It can save calibration to CSV file and load it.
    /// </summary>
    [SerializationVersion(1)]
    [SerializationGuid("17F21F32-D289-4fb3-B048-051A2DACBE9C")]
    public class CalibrationBase : IBrisaVoCalibration, IMxSerializable {

        /// <summary>
        /// Last line in the exported calibration file.
        /// </summary>
        public const string EndOfCalibrationInCSV = "# CALIBRATION END #";

        /// <summary>
        /// Per-sensel lookup tables, indexed [x, y] and then by raw reading; each entry is pressure
        /// in psi times scale. They stay null until initialize, and also when that direction has no
        /// frames.
        /// </summary>
        private ushort[,][] upMeasurements;
        private ushort[,][] downMeasurements;
        /// <summary>
        /// Frames of each direction in rising psi order, ending with the highest-pressure frame
        /// used for that direction.
        /// </summary>
        private CalibrationFrame[] upLookupFrames;
        private CalibrationFrame[] downLookupFrames;
        private CalibrationFrame creepFrame;
        /// <summary>
        /// Highest raw reading seen per sensel since initialize, stored row-major (y * width + x);
        /// it decides between the up and down table.
        /// </summary>
        private ushort[] lowestAllowedValue;

        private double calibratedMaxPressure;
        private bool isCalibrated = false;
        private List<CalibrationFrame> calibFrames;

        /// <summary>
        /// Multiplier for stored pressure: at 100 an entry of 1234 means 12.34 psi.
        /// </summary>
        private int scale;

        private BoxCalibration boxCal;

        private string name;
        private DateTime calibrationDate;
        private string description;

        private FrameMask healMask;
        private FrameMask activeMask;

        /// <summary>
        /// The main constructor.
        /// </summary>
        /// <param name="cfs">Array of calibration frames</param>
        public CalibrationBase(CalibrationFrame[] cfs) {
            scale = 100;
            calibFrames = new List<CalibrationFrame>();
            calibFrames.AddRange(cfs);
            // A Heal frame is kept inverted as the healing mask and a Mask frame becomes
            // ActiveMask; if several frames of one kind exist, the last one wins.
            for (int i = 0; i < calibFrames.Count; i++) {
                CalibrationFrame cf = calibFrames[i];
                if (cf.Type == CalibrationFrameType.Heal) {
                    healMask = new FrameMask(cf);
                    healMask.invert();
                }
                if (cf.Type == CalibrationFrameType.Mask) {
                    activeMask = new FrameMask(cf);
                }

            }
            // Needs at least one frame: with none, Size reads calibFrames[0] and throws.
            createLookupFramesArray();
        }

        /// <summary>
        ///  Constructor for calibrated measurements.
        /// </summary>
        /// <param name="cfs">Array of calibration frames</param>
        /// <param name="boxCal">Box Calibration defining measurements box</param>
        public CalibrationBase(CalibrationFrame[] cfs, BoxCalibration boxCal) : this(cfs) {
            // The chained constructor has already sorted the frames into lookup arrays. Those
            // arrays hold the same frame instances, so whatever calibrate changes in them is what
            // initialize later reads.
            this.boxCal = boxCal;
            if (BoxCal != null) {
                foreach (CalibrationFrame cf in calibFrames) {
                    BoxCal.calibrate(cf);
                }
            }
        }

        /// <summary>
        /// On deserialization this method is called to load the object from a serialized form.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type"></param>
        protected CalibrationBase(MxSerializationInfo info, MxSerializationType type) {
            scale = info.GetInt32("scale");
            // "Name" is absent in older serialized data, so it stays null there.
            name = info.ContainsName("Name") ? info.GetString("Name") : null;
            description = info.ContainsName("Description") ? info.GetString("Description") : null;

            try { 
                CalibrationFrame[] cfs = (CalibrationFrame[])info.GetValue("calibrationFrames");
                calibFrames = new List<CalibrationFrame>((CalibrationFrame[])info.GetValue("calibrationFrames"));
            } catch(Exception) {
                calibFrames = new List<CalibrationFrame>();
                Frame[] cfs = (Frame[])info.GetValue("calibrationFrames");
                foreach (Frame f in cfs) {
                    calibFrames.Add((CalibrationFrame)f);
                }
            }
            
            for (int i = 0; i < calibFrames.Count; i++) {
                CalibrationFrame cf = calibFrames[i];
                if (cf.Type == CalibrationFrameType.Heal) {
                    healMask = new FrameMask(cf);
                    healMask.invert();
                }
                if (cf.Type == CalibrationFrameType.Mask) {
                    activeMask = new FrameMask(cf);
                }

            }

            // "BoxCal" is written only when a box calibration was set, so its absence is normal.
            if (info.ContainsName("BoxCal")) {
                this.boxCal = (BoxCalibration)info.GetValue("BoxCal");
                foreach(CalibrationFrame cf in calibFrames){
                    BoxCal.calibrate(cf);
                }
            }

            createLookupFramesArray();
        }

        /// <summary>
        ///  Returns the box calibration used to calibrate individual frames.
        /// </summary>
        public BoxCalibration BoxCal {
            get { return boxCal; }
        }

        /// <summary>
        /// Sets the coefficients for box calibration.
        /// </summary>
        /// <param name="box"></param>
        private void setBox(BoxCalibration box) {
            this.boxCal = box;
        }

        /// <summary>
        /// Name of the calibration.
        /// </summary>
        public string Name {
            get { return name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Get number of frames in calibration.
        /// </summary>
        public int FramesCount {
            get {
                if (calibFrames != null) {
                    return calibFrames.Count;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Get frame specified by index.
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <returns></returns>
        public Frame getFrame(int frameNumber){
            return calibFrames[frameNumber];
        }

        /// <summary>
        /// This method creates lookup frames out of all the calibration frames recorded.
        /// For each sensel, lookup frame then has the measured pressure for individual captured values.
        /// This method also finds which frame has the maximum pressure recorded and which frame has the smallest recorded, and those are the creep and the up frames
        /// </summary>
        private void createLookupFramesArray() {

            // Keyed by psi, so each direction comes out in rising pressure order; a second frame
            // at an already seen psi is dropped and the first one kept.
            SortedDictionary<double, CalibrationFrame> upFrames = new SortedDictionary<double, CalibrationFrame>();
            SortedDictionary<double, CalibrationFrame> downFrames = new SortedDictionary<double, CalibrationFrame>();

            double activeUpTo = 0;
            double activeDownTo = 0;
            creepFrame = null;

            for (int i = 0; i < calibFrames.Count; i++) {
                CalibrationFrame cf = calibFrames[i];
                // Any frame below 0.001 psi counts as the zero-pressure creep frame whatever its
                // Type, and the last such frame wins. Heal and Mask frames above that pressure go
                // into neither list.
                if (cf.Psi < 0.001) {
                    creepFrame = cf;
                } else {
                    if (cf.Type == CalibrationFrameType.Up) {
                        if (cf.Psi > activeUpTo) {
                            activeUpTo = cf.Psi;
                        }
                        if (!upFrames.ContainsKey(cf.Psi)) {
                            upFrames.Add(cf.Psi, cf);
                        }
                    }

                    if (cf.Type == CalibrationFrameType.Down) {
                        if (cf.Psi > activeDownTo) {
                            activeDownTo = cf.Psi;
                        }
                        if (!downFrames.ContainsKey(cf.Psi)) {
                            downFrames.Add(cf.Psi, cf);
                        }
                    }

                }
            }

            // Without a recorded creep frame an all-zero frame at 0 psi is the baseline, so every
            // sensel's table starts at reading 0.
            if (creepFrame == null) {
                // set up manually
                ushort[] data = new ushort[Size.Height * Size.Width];
                creepFrame = new CalibrationFrame(Size.Width, Size.Height, data, calibFrames[0].Scale, CalibrationFrameType.None, 0, 0, 0);
            }

            if (upFrames.Count > 0) {
                // The direction that stopped at the lower pressure gets one spare slot, filled
                // below with the other direction's top frame, so both tables reach the same
                // maximum. Example: up to 30 psi and down to 25 psi gives the down array its own
                // frames plus the 30-psi up frame. Equal tops add no slot.
                upLookupFrames = new CalibrationFrame[(activeUpTo < activeDownTo) ? upFrames.Count + 1 : upFrames.Count];
                upFrames.Values.CopyTo(upLookupFrames, 0);
            }

            if (downFrames.Count > 0) {
                downLookupFrames = new CalibrationFrame[(activeUpTo > activeDownTo) ? downFrames.Count + 1 : downFrames.Count];
                downFrames.Values.CopyTo(downLookupFrames, 0);
            }

            if (upLookupFrames != null && downLookupFrames != null) {
                if (activeUpTo > activeDownTo) {
                    downLookupFrames[downLookupFrames.Length - 1] = upLookupFrames[upLookupFrames.Length - 1];
                } else if (activeUpTo < activeDownTo) {
                    upLookupFrames[upLookupFrames.Length - 1] = downLookupFrames[downLookupFrames.Length - 1];
                }
            }

            // Highest psi recorded in either direction; creep frames do not count.
            calibratedMaxPressure = Math.Max(activeUpTo, activeDownTo);
        }

        /// <summary>
        /// This method actually makes the lookup arrays.
        /// Computes a lookup table for each sensel using the calibration frames. The usage doesn't need to call this method, but <see cref="calibrate"/> calls it automatically.
        /// </summary>
        public int initialize() {
            // Tables are built once; later calls return at once even if frames changed. Always
            // returns 0.
            if (isCalibrated) {
                return 0; // if calibration has been already initialized, do not do it again
            }
            // Allocated fresh here, so the hysteresis state starts at zero for every sensel.
            lowestAllowedValue = new ushort[Size.Width * Size.Height];
            if (upLookupFrames != null) {
                upMeasurements = new ushort[Size.Width, Size.Height][];
                for (int y = 0; y < Size.Height; ++y){
                    for (int x = 0; x < Size.Width; ++x) {
                        upMeasurements[x, y] = getMeasurementForSensel(x, y, true);
                    }
                }
            }
            if (downLookupFrames != null) {
                downMeasurements = new ushort[Size.Width, Size.Height][];
                for (int y = 0; y < Size.Height; ++y){
                    for (int x = 0; x < Size.Width; ++x) {
                        downMeasurements[x, y] = getMeasurementForSensel(x, y, false);
                    }
                }
            } 
            isCalibrated = true;
            return 0;
        }

        /// <summary>
        /// This method creates a lookup table for individual sensel. It is indexed by output value and it puts recorded pressure value to the index.
        /// </summary>
        /// <param name="x">width position in the frame</param>
        /// <param name="y">height position in the frame</param>
        /// <param name="up">should the 'up' data be used - T/F</param>
        /// <returns></returns>
        internal ushort[] getMeasurementForSensel(int x, int y, bool up) {
            CalibrationFrame[] lookupFrames = up ? upLookupFrames : downLookupFrames;
            if (lookupFrames == null) { //would be null if I'm looking for up frame and up frame isn't present..
                return null;
            }
            // The top frame fixes the table length: readings 0 through its reading for this sensel
            // get an entry, and the calibrate path clamps higher readings to the last one.
            CalibrationFrame lastFrame = lookupFrames[lookupFrames.Length - 1];

            ushort maxData = lastFrame.getData(x, y); // maximal valid value for this sensel
            double psi = lastFrame.Psi;
            ushort[] ret = new ushort[maxData + 1]; // we allocate array for the whole valid range of outputs - this is faster then other methods

            CalibrationFrame prevCalFrame = creepFrame; // first value is a given creep frame

            // Enumeration starts at the lowest-pressure frame; the first segment runs from the
            // creep frame to the first frame whose reading exceeds the creep reading.
            IEnumerator frameEnum = lookupFrames.GetEnumerator();
            frameEnum.MoveNext();
            CalibrationFrame nextCalFrame = (CalibrationFrame)frameEnum.Current;
            while (nextCalFrame.getData(x, y) <= creepFrame.getData(x, y)) { // we cannot have regression from equal values, so we need to find the first frame higher than creep
                bool moveNext = frameEnum.MoveNext();
                if (!moveNext){
                    break;
                }
                nextCalFrame = (CalibrationFrame)frameEnum.Current;
            }

            ushort nextValue = nextCalFrame.getData(x, y);
            ushort prevValue = prevCalFrame.getData(x, y);
            double prevPsi = prevCalFrame.Psi;

            double psiDiff = nextCalFrame.Psi - prevPsi;
            double valDiff = (double)(nextValue - prevValue);
            // Slope is psi per raw count.
            double slope = psiDiff / valDiff;

            // Entries below the creep reading stay 0, i.e. zero pressure.
            for (int i = creepFrame.getData(x, y); i <= maxData; i++) {
                if (nextValue <= i && (object)nextCalFrame != (object)lastFrame) { // if we have the new regression line (if we have e.g. [7, 0], [10, 100], [20, 200], [21, 203], [22, 210]), the regression line - and therefore its slope - will flap between segments.
                    // The old segment end becomes the new start. The loop below moves the end at
                    // least one frame forward and keeps skipping frames whose reading rises by
                    // less than twice their psi step, i.e. segments steeper than 0.5 psi per
                    // count. Example: from reading 200 at 10 psi, a frame at 203 and 20 psi rises
                    // only 3 < 20 and is skipped. When the enumerator runs out, the last frame is
                    // the end.
                    prevCalFrame = nextCalFrame;
                    while ((object)nextCalFrame == (object)prevCalFrame ||          // if I'm still spanning current regression line, needn't to recompute
                        ((nextCalFrame.getData(x, y) - prevCalFrame.getData(x, y)) < (nextCalFrame.Psi - prevCalFrame.Psi) * 2)) { // if slance is <-0.5;0.5> -> step bigger than 2
                        bool moveNext = frameEnum.MoveNext();
                        if (!moveNext){
                            break;
                        }
                        nextCalFrame = (CalibrationFrame)frameEnum.Current;
                    }
                    nextValue = nextCalFrame.getData(x, y);
                    prevValue = prevCalFrame.getData(x, y);
                    prevPsi = prevCalFrame.Psi;

                    psiDiff = nextCalFrame.Psi - prevPsi;
                    valDiff = (double)(nextValue - prevValue);

                    // A segment whose readings do not rise is flat: every reading in it maps to
                    // the start pressure.
                    slope = valDiff > 0 ? psiDiff / valDiff: 0;
                }

                // Linear interpolation from the segment start, rounded to the nearest unit of
                // scale. Example: start 100 counts at 5 psi, end 300 counts at 15 psi gives slope
                // 0.05; reading 200 gives 10 psi, stored as 1000. At scale 100, pressures above
                // 655.35 psi do not fit a ushort.
                ret[i] = (ushort)((prevPsi + (i - prevValue) * slope) * scale + 0.5);
            }

            return ret;
        }

        /// <summary>
        /// This method allows for more general usage. If it's called more than once in a row before checking for other frame, it cannot regress prev values of that frame.
        /// </summary>
        /// <param name="x">width position in the frame</param>
        /// <param name="y">height position in the frame</param>
        /// <param name="maxData"></param>
        /// <returns></returns>
        private ushort getMeasurementForSensel(int x, int y, ushort maxData) {
            // Here maxData is the raw reading being converted. It is clamped to the table, so
            // readings past the top frame's reading get the last entry. With only one direction
            // recorded, that table is used directly.
            if (downLookupFrames == null) {
                return upMeasurements[x, y][Math.Max(0, Math.Min(maxData, upMeasurements[x, y].GetLength(0) - 1))];
            } else if (upLookupFrames == null) {
                return downMeasurements[x, y][Math.Max(0, Math.Min(maxData, downMeasurements[x, y].GetLength(0) - 1))];
            } else {
                // The stored maximum only ever rises, so calls must come in frame order: a new
                // maximum for the sensel reads the up curve, while a reading at or below an
                // earlier maximum takes the lower of the two curves.
                bool wasBigger;
                if (lowestAllowedValue[y * Size.Width + x] < maxData) { // this is to keep the cursor up after being in `hysterezis area`
                    lowestAllowedValue[y * Size.Width + x] = maxData;
                    wasBigger = true;
                } else {
                    wasBigger = false;
                }
                ushort upValue = upMeasurements[x, y][Math.Max(0, Math.Min(maxData, upMeasurements[x, y].GetLength(0) - 1))];
                ushort downValue = downMeasurements[x, y][Math.Max(0, Math.Min(maxData, downMeasurements[x, y].GetLength(0) - 1))];
                if (wasBigger) {
                    return upValue;
                } else {
                    return Math.Min(upValue, downValue);
                }
            }
        }

        /// <summary>
        /// Maps pressure units to data units one to one; any other value throws
        /// NotImplementedException.
        /// </summary>
        internal static BrisaVoDataUnits ToDataUnits(BrisaVoPressureUnits pressureUnits) {
            switch (pressureUnits) {
                case BrisaVoPressureUnits.atm:
                    return BrisaVoDataUnits.atm;
                case BrisaVoPressureUnits.kPa:
                    return BrisaVoDataUnits.kPa;
                case BrisaVoPressureUnits.mmH2O:
                    return BrisaVoDataUnits.mmH2O;
                case BrisaVoPressureUnits.mmHg:
                    return BrisaVoDataUnits.mmHg;
                case BrisaVoPressureUnits.PSI:
                    return BrisaVoDataUnits.PSI;
                default:
                    throw new NotImplementedException(); 
            }
        }

        /// <inheritdoc/>
        public void clearHistory() {
            // does not support temporal filtering
        }

        /// <inheritdoc/>
        public void addHistoricFrame(IDataFrame frm) {
            // does not support temporal filtering
        }

        /// <inheritdoc/>
        public virtual void calibrate(IDataFrame frm) {
            // Builds the lookup tables on first use.
            if (!isCalibrated){
                initialize();
            }
            // Only Frame instances are accepted; the cast throws for any other IDataFrame. Values
            // are overwritten in place, so the raw readings are lost. The frame must not exceed
            // Size, or the table lookup goes out of range.
            Frame f = (Frame)frm;
            for (int y = 0; y < frm.Height; ++y){
                for (int x = 0; x < frm.Width; ++x) {
                    f.setData(x, y, getMeasurementForSensel(x, y, f.getData(x, y)));
                }
            }
            // Healing uses the inverted Heal frame and runs only after the whole frame is
            // converted.
            if (HealMask != null) {
                f.heal(HealMask);
            }

            // Marks the values as psi times scale, e.g. 1234 at scale 100 is 12.34 psi.
            f.Scale = scale;
            f.Units = ToDataUnits(CalibratedUnits);
        }
        /// <summary>
        /// Gain used to record this calibration. It is assumed that this calibration was recorded with only one gain setting
        /// and thus calibrating arbitrary frame with same gain setting will succeed.
        /// However, should the calibration contain frames with different gains, this will return -1.
        /// </summary>
        public int CalibratedGain {
            // Also -1 when there are no frames.
            get {
                if (calibFrames == null || calibFrames.Count == 0) {
                    return -1;
                }
                int g = calibFrames[0].Gain;
                for (int i = 1; i < calibFrames.Count; ++i) {
                    if (calibFrames[i].Gain != g){
                        return -1;
                    }
                }
                return g;
            }
        }

        /// <summary>
        /// Number of bytes per sensel after running calibration.
        /// </summary>
        public int CalibratedBytesPerSensel {
            get {
                return 2;
            }
        }

        /// <summary>
        /// Frame delay used to record this calibration. It is assumed that this calibration was recorded with only one delay
        /// and thus calibrating arbitrary frame with same delay setting will succeed.
        /// However, should the calibration contain frames with different delays, this will return -1.
        /// </summary>
        public int CalibratedDelay {
            get {
                if (calibFrames == null || calibFrames.Count == 0) {
                    return -1;
                }
                int d = calibFrames[0].Delay;
                for (int i = 1; i < calibFrames.Count; ++i) {
                    if (calibFrames[i].Delay != d){
                        return -1;
                    }
                }
                return d;
            }
        }

        /// <inheritdoc/>
        public Size Size {
            get {
                // Taken from the first frame; throws when there are no frames.
                return new Size(calibFrames[0].Width, calibFrames[0].Height);
            }
        }

        /// <inheritdoc/>
        public BrisaVoPressureUnits CalibratedUnits {
            get { return BrisaVoPressureUnits.PSI; }
        }

        /// <inheritdoc/>
        public double CalibratedMaxPressure {
            get { return calibratedMaxPressure; }
        }

        /// <inheritdoc/>
        public double CalibratedMinPressure {
            get { return 0; }
        }

        /// <summary>
        /// Date this calibration was performed.
        /// </summary>
        public DateTime CalibrationDate {
            get { return calibrationDate; }
        }

        private void setCalibrationDate(DateTime n){
            calibrationDate = n;
        }


        /// <summary>
        /// User-defined description of this calibration.
        /// </summary>
        public string Description {
            get { return description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Not implemented in this class.
        /// </summary>
        public string CalibrationType {
            get { return null; }
        }

        /// <summary>
        /// Not implemented in this class.
        /// </summary>
        public string CalibrationVersion {
            get { return null; }
        }

        /// <summary>
        /// Which sensels are currently bad enough to set them at calibrated 0.
        /// </summary>
        public FrameMask HealMask {
            get { return healMask; }
        }

        private void setHealingMask(FrameMask mask) {
            this.healMask = mask;
        }

        /// <summary>
        /// Which sensels are in calibrated area (2nd-order calibration) and which in uncalibrated.
        /// </summary>
        public FrameMask ActiveMask {
            get { return activeMask; }
        }

        private void setActiveMask(FrameMask mask) {
            this.activeMask = mask;
        }

        /// <inheritdoc/>
        public void GetObjectData(MxSerializationInfo info, MxSerializationType type) {
            // Keys must match those read by the deserializing constructor.
            info.AddValue("scale", scale);

            info.AddValue("calibrationFrames", calibFrames.ToArray());
            info.AddValue("Description", Description);
            info.AddValue("Name", Name);

            // Written only when set; the reader checks for the key.
            if (BoxCal != null){
                info.AddValue("BoxCal", BoxCal);
            }
        }

        /// <summary>
        /// Gets the measurements lookup table for up or down dataset.
        /// </summary>
        /// <param name="isUp">Is up dataset?</param>
        /// <returns></returns>
        internal ushort[,][] getMeasurements(bool isUp) {
            if (!isUp) {
                return downMeasurements;
            }
            return upMeasurements;
        }

        /// <summary>
        /// Creates a calibration from a CSV file. BrisaVo is able to export calibrations
        /// to CSV files and thus be able to import them later.
        /// </summary>
        /// <param name="filename">Name of the CSV file containing calibration frames</param>
        /// <returns>BrisaVo calibration</returns>
        public static CalibrationBase loadFromCSV(string filename) {
            List<CalibrationFrame> frames = new List<CalibrationFrame>();
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using(FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using(TextReader txr = new StreamReader(fs)) {
                    CalibrationBase ret = loadFromCSV(txr);
                    // The file name replaces the name stored inside the file.
                    ret.Name = Path.GetFileNameWithoutExtension(filename);
                    return ret;
                }
            }
        }

        /// <summary>
        /// Creates a calibration from a CSV string. BrisaVo is able to export calibrations
        /// to CSV text and thus be able to import them later.
        /// </summary>
        /// <param name="tr">reader of the csv calibration text</param>
        /// <returns>BrisaVo calibration</returns>
        public static CalibrationBase loadFromCSV(TextReader tr) {
            List<CalibrationFrame> frames = new List<CalibrationFrame>();
            // Expected layout, as written by saveToCSV: a first line that is skipped whatever it
            // holds, the name line, a date line, the header line, then frame rows.
            tr.ReadLine(); //one empty line on top
            // The name is the second comma field, so a name containing a comma is cut at it, and a
            // line without a comma throws.
            string name = tr.ReadLine().Split(',')[1];
            tr.ReadLine();
            string line = tr.ReadLine(); //all sorts of data

            Dictionary<string, int> headerColumns = new Dictionary<string, int>(); //mapping name-position
            String[] strs = line.Split(',');
            for (int i = 0; i < strs.Length; ++i) {
                if (strs[i].Length > 0) {
                    // Column names are trimmed and upper-cased so lookups ignore case; empty cells
                    // are skipped and a repeated name throws.
                    headerColumns.Add(strs[i].ToUpper().Trim(), i);
                }
            }

            // The line after the header is dropped before frame rows are read.
            tr.ReadLine(); // empty line
            while ((line = tr.ReadLine()) != null) {
                if (line.Length > 0){
                    // Reading stops at the end marker, so text after it is ignored; blank lines
                    // are skipped.
                    if (line.StartsWith(EndOfCalibrationInCSV)) {
                        break;
                    }
                    frames.Add(CalibrationFrame.FromString(line, headerColumns));
                }
            }

            // At least one frame line is required; with none the constructor throws.
            CalibrationBase ret = new CalibrationBase(frames.ToArray());
            ret.Name = name;
            return ret;
        }

        /// <summary>
        /// Creates a calibration from a CSV file using an old CSV format lacking the
        /// `**CALIBRATION_NAME**` string. BrisaVo is able to export calibrations
        /// to CSV files and thus be able to import them later. This is kept for
        /// old robots that didn't save calibration name to the CSV file. We cannot
        /// store calibration name inside the CSV file after export, because
        /// it is possible to import this CSV into Excel, and some names would break
        /// the import due to their names.
        /// </summary>
        /// <param name="filename">Name of the CSV file containing calibration frames</param>
        /// <returns>BrisaVo calibration</returns>
        public static CalibrationBase loadFromCsvOld(string filename) {
            List<CalibrationFrame> frames = new List<CalibrationFrame>();
            // Older layout: a skipped first line, the header on the second, one more skipped line,
            // then frame rows to end of file with no end marker check.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            TextReader txr = new StreamReader(fs);
            string line;
            try {
                txr.ReadLine(); //one empty line on top
                line = txr.ReadLine(); //all sorts of data

                Dictionary<string, int> headerColumns = new Dictionary<string, int>(); //mapping name-position
                String[] strs = line.Split(',');
                for (int i = 0; i < strs.Length; ++i) {
                    if (strs[i].Length > 0) {
                        headerColumns.Add(strs[i].ToUpper().Trim(), i);
                    }
                }

                txr.ReadLine(); // empty line

                while ((line = txr.ReadLine()) != null) {
                    if (line.Length > 0) {
                        frames.Add(CalibrationFrame.FromString(line, headerColumns));
                    }
                }
            } finally {
                // Closing the reader also closes the file stream.
                txr.Close();
            }
            CalibrationBase ret = new CalibrationBase(frames.ToArray());
            ret.Name = Path.GetFileNameWithoutExtension(filename);
            return ret;
        }

        /// <summary>
        /// Saves context of this calibration to a CSV file.
        /// </summary>
        /// <param name="filename">Name of the CSV file to save to</param>
        public void saveToCSV(String filename) {
            // With no frames no file is created.
            if(FramesCount == 0)
                return;
            using(TextWriter txw = File.CreateText(filename)) {
                saveToCSV(txw);
            }
        }

        /// <summary>
        /// Saves context of this calibration to a CSV file.
        /// </summary>
        /// <param name="tw">Text writer to put the calibration into</param>
        public void saveToCSV(TextWriter tw) {
            if (FramesCount == 0) {
                return;
            }
            // Loaders skip this first line and read the name from the second.
            tw.WriteLine("# CALIBRATION-KIT 3.0");                   // data file format type,
            tw.WriteLine("**CALIBRATION_NAME**," + Name);            // calibration name
            tw.WriteLine("*CALIBRATION_DATE*," + calibFrames[0].TimeStamp.ToString()); // calibration date
            tw.Write("Frame number, Frame time(s),");

            tw.WriteLine(calibFrames[0].getHeader(","));
            for (int i = 0; i < FramesCount; ++i) {
                // Frame time is seconds since the first frame: ticks are 100 ns, so 25,000,000
                // ticks is 2.5 s.
                tw.Write(String.Format("{0}, {1}, ", i, (calibFrames[i].TimeStamp - calibFrames[0].TimeStamp).Ticks / (double)1e7));
                tw.WriteLine(calibFrames[i].ToString(false, ","));
            }
        }

        /// <summary>
        /// Calibrates a frame that sits at <paramref name="loc"/> on the calibrated sensor: each
        /// sensel uses the lookup table of its position on the sensor.
        /// </summary>
        public virtual void calibrate(IDataFrame frm, Point loc) {
            if (!isCalibrated){
                initialize();
            }
            Frame f = (Frame)frm;
            for (int y = 0; y < frm.Height; ++y){
                for (int x = 0; x < frm.Width; ++x) {
                    f.setData(x, y, getMeasurementForSensel(loc.X + x, loc.Y + y, f.getData(x, y)));
                }
            }
            if (HealMask != null) {
                f.heal(HealMask);
            }
            f.Scale = scale;
            f.Units = ToDataUnits(CalibratedUnits);
        }

        /// <summary>
        /// Copy with cloned calibration frames. Those frames are already box-calibrated, so the box
        /// calibration is carried over without being applied again.
        /// </summary>
        public virtual IBrisaVoCalibration CloneCalibration() {
            CalibrationBase copy = new CalibrationBase(copyCalibFrames());
            copy.setBox(boxCal);
            copy.name = name;
            copy.scale = scale;
            return copy;
        }

        internal CalibrationFrame[] copyCalibFrames() {
            CalibrationFrame[] cs = new CalibrationFrame[calibFrames.Count];
            for (int i = 0; i < calibFrames.Count; ++i) {
                // Returns new frame objects, so retyping or replacing them leaves this
                // calibration's own frames untouched.
                cs[i] = (CalibrationFrame)calibFrames[i].Clone();
            }
            return cs;
        }

    }
}
