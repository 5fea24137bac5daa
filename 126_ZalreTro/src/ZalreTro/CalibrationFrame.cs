using System;
using System.Collections.Generic;
using System.Text;

namespace ZalreTro {
    /// <summary>
    /// Class representing a single frame of calibration data - capturing a series of packets at given pressure
    /// and computing an average of those captures and storing it as a calibration frame.
    /// These frames are then used to produce LUT tables in <see cref="ZalreTro.CalibrationBase"/>
    /// </summary>
    [SerializationGuid("AC28D902-D4D6-474d-9FFA-940F0D6D8752")]
    [SerializationVersion(1)]
    public class CalibrationFrame : Frame {

        private CalibrationFrameType type; // type of data contained in this frame (make, creep, calib frame, heal ..)
        /// <summary>
        /// Pressure this frame was recorded at; below 0.001 CalibrationBase treats the frame as the
        /// creep frame.
        /// </summary>
        private double psi;

        /// <summary>
        /// Main constructor of the class.
        /// </summary>
        /// <param name="width">Width of the frame</param>
        /// <param name="height">Height of the frame</param>
        /// <param name="data">Array of data from the sensor</param>
        /// <param name="scale">Scale of values in array `data` - by default 100</param>
        /// <param name="type">Type of this calibration frame</param>
        /// <param name="psi">Pressure in psi this calibration frame represents</param>
        /// <param name="gain">Default frame properties - sensor gain used to record this frame</param>
        /// <param name="delay">Default frame properties - sensor delay used to record this frame</param>
        public CalibrationFrame(int width, int height, ushort[] data, double scale, CalibrationFrameType type, double psi,  int gain, int delay)
            : this(width, height, data, scale, type, psi, gain, delay, DateTime.Now) {

            // The time stamp passed on is DateTime.Now, so it is the construction time.
        }

        private CalibrationFrame(int width, int height, ushort[] data, double scale, CalibrationFrameType type, double psi, int gain, int delay, DateTime time)
            : base(width, height, data, time, gain, delay) {
            this.type = type;
            this.psi = psi;
            this.Scale = scale;
        }

        /// <summary>
        /// Main constructor for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type"></param>
        protected CalibrationFrame(MxSerializationInfo info, MxSerializationType type)
            : base(info, type) {
            // Type is stored as its integer value, so renumbering CalibrationFrameType changes the
            // meaning of data already saved.
            this.type = (CalibrationFrameType)info.GetInt32("type");
            this.psi = info.GetDouble("psi");
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="frm"></param>
        protected CalibrationFrame(CalibrationFrame frm)
            : base(frm) {
            type = frm.type;
            psi = frm.psi;
        }

        /// <summary>
        /// Constructor to use when calibration frames are of type <see cref="ZalreTro.CalibrationFrameType.Mask"/> or <see cref="ZalreTro.CalibrationFrameType.Heal"/>
        /// This averages all the input frames in the array.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="type"></param>
        /// <param name="psi"></param>
        public CalibrationFrame(Frame[] session, CalibrationFrameType type, double psi, int gain, int delay)
            : base(session[0].Width, session[0].Height, DateTime.Now, gain, delay) {

            this.type = type;
            this.psi = psi;


            // Needs at least one frame, since session[0] sets the size; every frame must be at
            // least that large.
            int frameCount = session.Length;
            // Sums are kept in double so adding many ushort readings cannot overflow.
            double[] tempForAveraging = new double[Height * Width];

            for (int i = 0; i < frameCount; i++) {
                Frame f = session[i];
                for (int y = 0; y < Height; y++) {
                    for (int x = 0; x < Width; x++) {
                        tempForAveraging[y * Width + x] += (double)f.getData(x, y);
                    }
                }
            }
            for (int i = 0; i < data.Length; i++) {
                // Rounded to nearest: readings 10, 11 and 11 average 10.67 and store 11.
                data[i] = (ushort)((tempForAveraging[i] / frameCount) + 0.5);
            }
        }

        /// <summary>
        /// What type of calibration frame this frame is.
        /// </summary>
        public CalibrationFrameType Type {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Pressure in psi of this calibration frame
        /// </summary>
        public double Psi {
            get { return psi; }
        }

        /// <summary>
        /// Returns a textual representation of this frame.
        /// </summary>
        public override string Info {
            get { return ToString(); }
        }

        /// <summary>
        /// Sets the units of the frame. Note that only raw data units are supported in calibration frames.
        /// </summary>
        public override BrisaVoDataUnits Units {
            set {
                // Both uS and raw are accepted; any other unit throws, so a calibration frame is
                // never relabelled as pressure.
                if (value != BrisaVoDataUnits.uS && value != BrisaVoDataUnits.RAW) { // it only works with raw units!
                    throw new NotSupportedException("Only Raw data units are supported in calibration frames");
                }
                base.Units = value;
            }
        }

        /// <inheritdoc/>
        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type) {
            base.GetObjectData(info, type);
            info.AddValue("type", (int)this.type);
            info.AddValue("psi", psi);
            // The deserializing constructor does not read this back.
            info.AddValue("Info", Info); // this is for human reader
        }

        /// <summary>
        /// Parses calibration frame from a line of CSV. The constructor parses a string to a given type.
        /// Usefull when loading calibration from different sources.
        /// The frame can be either recorded using CalibrationKit tool, or from an old Mx Studio.
        /// </summary>
        /// <param name="s">Comma separated values containing calibration frame</param>
        /// <returns></returns>
        public static CalibrationFrame FromString(string s, Dictionary<string,int> columns) {
            String[] strs = s.Split(',');

            CalibrationFrameType type = CalibrationFrameType.Up;
            // Required columns, as upper-cased keys: FRAME TYPE, PSI, TIME, ROWS, COLS, SCALE,
            // DELAY, GAIN and DATA; a missing one throws KeyNotFoundException.
            int pos = columns["FRAME TYPE"];
            // The type is matched ignoring case; NONE is not accepted.
            switch (strs[pos].ToUpper()) {
                case ("UP"): type = CalibrationFrameType.Up; break;
                case ("DOWN"): type = CalibrationFrameType.Down; break;
                case ("CREEP"): type = CalibrationFrameType.Creep; break;
                case ("HEAL"): type = CalibrationFrameType.Heal; break;
                case ("MASK"): type = CalibrationFrameType.Mask; break;
                default: throw new MxInvalidValueException("Unknown type of calibration frame: " + strs[pos]);
            }

            pos = columns["PSI"];
            double psi = double.Parse(strs[pos]);

            pos = columns["TIME"];
            DateTime dt;
            try {
                dt = new DateTime(long.Parse(strs[pos]));
            } catch (Exception) {
                dt = DateTime.MinValue;
            }
            pos = columns["ROWS"];
            int rows = int.Parse(strs[pos]);

            pos = columns["COLS"];
            int cols = int.Parse(strs[pos]);

            pos = columns["SCALE"];
            double scale = double.Parse(strs[pos]);
            pos = columns["DELAY"];
            int delay = int.Parse(strs[pos]);
            pos = columns["GAIN"];
            int gain = int.Parse(strs[pos]);
            //labeling positions
            ushort[] data = new ushort[rows * cols];
            // The rows * cols sensel values fill consecutive fields starting at the DATA column;
            // too few fields throw.
            pos = columns["DATA"];

            for (int i = 0; i < data.Length; ++i) {
                // Values in the CSV are divided by scale, so they are multiplied back and rounded:
                // 2.456 at scale 100 stores 246.
                data[i] = (ushort)(double.Parse(strs[pos+i]) * scale + 0.5);
            }

            // cols is the width and rows the height.
            return new CalibrationFrame(cols, rows, data, scale, type, psi, gain, delay, dt);
        }

        /// <summary>
        /// Converts frame type to a human-readable string;
        /// </summary>
        /// <param name="type">Type of this calibration frame</param>
        /// <returns>Type in clear text.</returns>
        public static string typeToString(CalibrationFrameType type) {
            switch (type) {
                case CalibrationFrameType.None: return "NONE";
                case CalibrationFrameType.Creep: return "CREEP";
                case CalibrationFrameType.Down: return "DOWN";
                case CalibrationFrameType.Mask: return "MASK";
                case CalibrationFrameType.Up: return "UP";
                case CalibrationFrameType.Heal: return "HEAL";
            }
            // Any value not listed above throws.
            throw new Exception();
        }

        /// <inheritdoc/>
        public override IDataFrame Clone() {
            return new CalibrationFrame(this);
        }

        /// <summary>
        /// Converts this frame into human-readable format.
        /// </summary>
        /// <returns>Human-readable frame.</returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append(typeToString(Type)).Append(String.Format(", gain {0}", Gain)).Append(String.Format(", delay {0}", Delay)).Append(psi.ToString("g"));
            sb.Append(", ");
            return sb.ToString();
        }

        /// <inheritdoc/>
        public override string getHeaderWithoutSensels(string delimiter) {
            StringBuilder sb = new StringBuilder();

            sb.Append("Frame Type").Append(delimiter);
            sb.Append("PSI").Append(delimiter);
            sb.Append(base.getHeaderWithoutSensels(delimiter));
            return sb.ToString();
        }

        /// <summary>
        /// This method dumps a type, pressure, gain and delay as a string together with frame string provided by `base` 
        /// </summary>
        /// <param name="delimiter">Delimiter</param>
        /// <returns>String, ideally CSV row, with frame  without sensels</returns>
        public override string ToStringWithoutSensels(string delimiter) {
            StringBuilder sb = new StringBuilder();
            sb.Append(typeToString(Type)).Append(delimiter).Append(psi.ToString("g")).Append(delimiter);
            sb.Append(base.ToStringWithoutSensels(delimiter));
            return sb.ToString();
        }
    }
}
