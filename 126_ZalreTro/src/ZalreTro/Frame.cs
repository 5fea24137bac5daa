/*
 * Frame holds a grid of 16-bit raw readings with a timestamp, gain, delay, units and a scale
 * factor; output and statistics divide raw values by that scale. Cells live in one flat array, row
 * by row, and FrameMask grids of the same size select which cells sums, minimum and maximum,
 * centre of gravity, statistics and filters use. Most processing methods change the array in
 * place, while Clone, averageByNeighbors, applyOffsetAndCut and transformFrame build a new Frame.
 * Per-mask statistics are cached in a dictionary guarded by lockObject, and the cache is bypassed
 * while IsDirty is true. The frame can be written to and read from MxSerializationInfo as binary
 * or XML, and written as delimited text rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace ZalreTro {
    [SerializationGuid("EB67997D-D526-4035-8923-B73DF4203EB5")]
    [SerializationVersion(1)]
    public class Frame : IDataFrame, IMxSerializable {
        /// <summary>
        /// Cell (x, y) is stored at index y * width + x, so in a frame 4 wide the cell (1, 2) is at
        /// index 9. The length is width * height.
        /// </summary>
        public ushort[] data;
        private int width;
        private int height;
        protected BrisaVoDataUnits units;
        private int delay;
        private int gain;
        private bool isDirty;
        private string info;
        /// <summary>
        /// Raw values are real values multiplied by scale: output divides by it and loadFromCSV and
        /// applyThreshold multiply by it. The default of 1 leaves raw values unchanged.
        /// </summary>
        private double scale = 1d;
        /// <summary>
        /// Guards only the Stats dictionary.
        /// </summary>
        private object lockObject = new object();
        public int Delay {
            get { return delay; }
            private set { delay = value; }
        }
        public int Gain {
            get { return gain; }
            private set { gain = value; }
        }
        public int Width {
            get { return width; }
        }
        public int Height {
            get { return height; }
        }
        public double Scale {
            get { return scale; }
            // Zero, NaN and infinity are rejected because several methods divide by Scale.
            // Negative values are accepted. The serialization constructor writes the field
            // directly and skips this check.
            set {
                if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                    throw new ArgumentOutOfRangeException("value");
                scale = value;
            }
        }
        public virtual BrisaVoDataUnits Units {
            get { return units; }
            set { units = value; }
        }
        /// <summary>
        /// FrameMask does not override Equals, so masks are matched by reference: a separate mask
        /// with the same cells gets its own cache entry.
        /// </summary>
        private Dictionary<FrameMask, FrameStat> Stats { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsDirty {
            get { return isDirty; }
            set { isDirty = value; }
        }
        #region Initializations
        /// <summary>
        /// The array is reallocated only when the size differs. Gain, Delay, Units, Info and the
        /// Stats cache are left as they were.
        /// </summary>
        public void setEqualTo(Frame f) {
            if (f.height != height || f.width != width) {
                height = f.height;
                width = f.width;
                data = new ushort[height * width];
            }
            Array.Copy(f.data, data, width * height);
            IsDirty = f.IsDirty;
            Scale = f.Scale;
            TimeStamp = f.TimeStamp;
        }

        /// <summary>
        /// The new data array is zero-filled, Scale stays 1 and Units keeps its default value.
        /// </summary>
        public Frame(int width, int height, DateTime timestamp, int gain, int delay) {
            this.Stats = new Dictionary<FrameMask, FrameStat>();

            this.width = width;
            this.height = height;
            TimeStamp = timestamp;
            this.data = new ushort[height * width];

            this.Gain = gain;
            this.Delay = delay;
        }
        /// <summary>
        /// Only the first height * width elements of data are copied, so the frame never shares the
        /// caller's array.
        /// </summary>
        public Frame(int width, int height, ushort[] data, DateTime timestamp, int gain, int delay)
            : this(width, height, timestamp, gain, delay) {
            Array.Copy(data, this.data, height * width);
        }
        /// <summary>
        /// Gain and Delay default to 0 when absent. The timestamp is read as a DateTime under
        /// "Timestamp", falling back to an Int64 tick count if that read throws, or under the
        /// lower-case name "timestamp" when "Timestamp" is absent.
        /// </summary>
        protected Frame(MxSerializationInfo info, MxSerializationType type) {
            this.Stats = new Dictionary<FrameMask, FrameStat>();
            width = info.GetInt32("Width");
            height = info.GetInt32("Height");
            scale = info.GetDouble("Scale");
            Units = (BrisaVoDataUnits)info.GetInt32("Units");
            Delay = info.ContainsName("Delay") ? info.GetInt32("Delay") : 0;
            Gain = info.ContainsName("Gain") ? info.GetInt32("Gain") : 0;
            if (info.ContainsName("Timestamp")) {
                try {
                    TimeStamp = info.GetDateTime("Timestamp");
                } catch (Exception) {
                    TimeStamp = new DateTime(info.GetInt64("Timestamp"));
                }
            } else {
                TimeStamp = info.GetDateTime("timestamp");
            }
            switch (type) {
                case MxSerializationType.Binary:
                    object o = info.GetValue("Data");
                    // A rectangular array is copied byte for byte into the flat array in memory
                    // order, with the last index varying fastest. A flat array is used as the
                    // frame's own array without copying.
                    if (o is ushort[,]) {
                        data = new ushort[height * width];
                        Buffer.BlockCopy((ushort[,])o, 0, data, 0, Buffer.ByteLength(data));
                    } else {
                        data = (ushort[])o;
                    }
                    break;
                case MxSerializationType.Xml:
                    // XML data is a comma-separated list of raw values, which must contain exactly
                    // height * width entries.
                    string[] strData = info.GetString("Data").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (height * width != strData.Length) throw new MxInvalidValueException(String.Format("Invalid height {0} x width {1} != data:length {2}", height, width, strData.Length));
                    data = new ushort[height * width];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = ushort.Parse(strData[i]);
                    break;
            }
        }
        /// <summary>
        /// Data goes through the array-copying constructor, so the clone owns its own array. Info
        /// and the Stats cache are not carried over.
        /// </summary>
        protected Frame(Frame frm)
            : this(frm.Width, frm.Height, frm.data, frm.TimeStamp, frm.Gain, frm.Delay) {
            this.IsDirty = frm.IsDirty;
            this.Scale = frm.Scale;
            this.Units = frm.Units;
        }
        #endregion
        #region IMxSerializable Members

        /// <summary>
        /// Timestamp is always written under "Timestamp", the first name the reading constructor
        /// looks for.
        /// </summary>
        public virtual void GetObjectData(MxSerializationInfo info, MxSerializationType type) {
            info.AddValue("Width", Width);
            info.AddValue("Height", Height);
            info.AddValue("Scale", Scale);
            info.AddValue("Units", (int)Units);
            info.AddValue("Timestamp", TimeStamp);
            info.AddValue("Gain", Gain);
            info.AddValue("Delay", Delay);
            switch (type) {
                case MxSerializationType.Binary:
                    info.AddValue("Data", data);
                    break;
                case MxSerializationType.Xml:
                    StringBuilder sb = new StringBuilder();
                    foreach (ushort n in data)
                        sb.Append(n).Append(",");
                    // Drops the comma after the last value, so three cells 1, 2 and 3 give
                    // "1,2,3".
                    sb.Remove(sb.Length - 1, 1);
                    info.AddValue("Data", sb.ToString());
                    break;
            }
        }

        #endregion
        /// <summary>Data processing functions</summary>
        #region Processing

        /// <summary>Отдает копию неизменяемого дива</summary>
        /// <returns>Возвращает копию этого дива</returns>
        public virtual IDataFrame Clone() {
            return new Frame(this);
        }
        public ushort[] getData() {
            // Returns a copy, so changing the result does not touch the frame.
            return (ushort[])data.Clone();
        }

        public ushort getData(int x, int y) {
            return data[y * width + x];
        }
        public virtual string Info {
            get { return info; }
            set { info = value; }
        }
        /// <summary>
        /// The limits are given in real units and converted to raw values with Scale, with the
        /// fraction cut off. With Scale 10, lower 2.5 and upper 100, the raw limits are 25 and
        /// 1000: a cell of 20 becomes 0, a cell of 1500 becomes 1000 and a cell of 500 stays. A raw
        /// upper limit above 65535 is capped at 65535.
        /// </summary>
        public void applyThreshold(double lower, double upper) {
            ushort ulower = (ushort)(lower * Scale);
            ushort uupper = (upper * Scale <= ushort.MaxValue) ? (ushort)(upper * Scale) : ushort.MaxValue;
            for (int i = 0; i < data.Length; i++) {
                if (data[i] < ulower) data[i] = 0;
                else if (data[i] > uupper) data[i] = uupper;
            }
        }
        public void applyThreshold(Range rng) {
            applyThreshold(rng.Threshold, rng.UpperThreshold);
        }

        /// <summary>Проводит сложение фреймов (поточечно)</summary>
        /// <param name="frm">слагаемое</param>
        public void add(Frame frm) {
            if (frm.Width != Width || frm.Height != Height)
                throw new Exception("Frames have different sizes");
            for (int i = 0; i < data.Length; i++)
                data[i] = (ushort)(data[i] + frm.data[i]);
        }
        /// <summary>Проводит вычитание фреймов (поточечно)</summary>
        /// <param name="frm">вычитаемое</param>
        public void subtract(Frame frm) {
            if (frm.Width != Width || frm.Height != Height)
                throw new Exception("Frames have different sizes");

            for (int i = 0; i < data.Length; i++)
                data[i] = (ushort)Math.Max(0, data[i] - frm.data[i]);
        }
        /// <summary>
        /// Unlike applyThreshold, the threshold is raw and is not multiplied by Scale. Cells equal
        /// to the threshold are kept.
        /// </summary>
        public void cutWithThreshold(int threshold) {
            for (int i = 0; i < data.Length; i++) {
                if (data[i] < threshold) data[i] = 0;
            }
        }

        public void setData(int x, int y, ushort value) {
            data[y * width + x] = value;
        }

        /// <summary>
        /// The array must have exactly this frame's length. Its values are copied, not shared.
        /// </summary>
        public void setData(ushort[] data) {
            if (this.data.Length != data.Length)
                throw new IncompatibleFrameException("Input array size is not equal this frames data size");

            Buffer.BlockCopy(data, 0, this.data, 0, Buffer.ByteLength(data));
        }

        /// <summary>
        /// Each cell selected by fm is replaced with the rounded mean of its unselected neighbours
        /// among the up to eight around it. Because fm is not changed, cells healed earlier in the
        /// scan are still skipped as neighbours, so the order of the scan does not affect the
        /// result.
        /// </summary>
        public void heal(FrameMask fm) {
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    if (!fm.getMask(j, i)) continue;

                    int sum = 0;
                    int neighbourCount = 0;
                    for (int y = i - 1; y <= i + 1; y++)
                        for (int x = j - 1; x <= j + 1; x++) {
                            if (y < 0 || x < 0 || y >= height || x >= width || fm.getMask(x, y)) continue;
                            // The running sum is kept in an int so that large neighbours do
                            // not wrap.
                            sum += data[y * width + x];
                            neighbourCount++;
                        }
                    // Adding 0.5 before the cast rounds half up: neighbours 10 and 11 give 10.5 +
                    // 0.5 = 11.
                    data[i * width + j] = (ushort)(sum / (double)neighbourCount + 0.5);
                }
        }

        public bool isZero() {
            for (int i = 0; i < data.Length; i++)
                if (data[i] != 0) return false;
            return true;
        }
        #endregion
        #region Output

        /// <summary>
        /// Cell columns are labelled "(x,y)" with 1-based coordinates, row by row, in the same
        /// order ToString writes the values.
        /// </summary>
        public virtual string getHeader(string delimiter) {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(getHeaderWithoutSensels(delimiter));
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    sb.Append(string.Format("({0},{1})", j + 1, i + 1)).Append(delimiter);
                }
            sb.Append("\n");
            return sb.ToString();
        }
        /// <summary>
        /// Labels only the selected cells, matching the columns of the ToString overload that takes
        /// the same selection.
        /// </summary>
        public virtual string getHeaderForSelection(string delimiter, FrameMask selection) {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(getHeaderWithoutSensels(delimiter));

            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    if (!selection.getMask(j, i)) continue;
                    sb.Append(string.Format("({0},{1})", j + 1, i + 1)).Append(delimiter);
                }
            sb.Append("\n");
            return sb.ToString();
        }
        /// <summary>
        /// These six labels match the six fields ToStringWithoutSensels writes, in the same order.
        /// Every label is followed by the delimiter, so the cell labels follow directly.
        /// </summary>
        public virtual string getHeaderWithoutSensels(string delimiter) {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append("MS").Append(delimiter)
                .Append("H").Append(delimiter)
                .Append("W").Append(delimiter)
                .Append("Scale").Append(delimiter)
                .Append("GAIN").Append(delimiter)
                .Append("DELAY").Append(delimiter);
            return sb.ToString();
        }
        public virtual string ToString(bool needHeader, string delimiter) {
            StringBuilder sb = new StringBuilder(1024);
            if (needHeader) sb.AppendLine(getHeader(delimiter));
            sb.Append(ToStringWithoutSensels(delimiter));
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    // Raw values are divided by Scale and printed with up to 16 decimal places and
                    // no trailing zeros, using the current culture: a raw 25 with Scale 10 prints
                    // "2.5".
                    sb.Append((data[i * width + j] / Scale).ToString("0.################")).Append(delimiter);
                }
            return sb.ToString();
        }
        public virtual string ToString(bool needHeader, string delimiter, FrameMask selection) {
            StringBuilder sb = new StringBuilder(1024);
            if (needHeader) sb.AppendLine(getHeaderForSelection(delimiter, selection));
            sb.Append(ToStringWithoutSensels(delimiter));
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    if (!selection.getMask(j, i)) continue;
                    sb.Append((data[i * width + j] / Scale).ToString("0.################")).Append(delimiter);
                }
            return sb.ToString();
        }
        public virtual string ToStringWithoutSensels(string delimiter) {
            StringBuilder sb = new StringBuilder(1024);
            // The timestamp is written as its tick count.
            sb.Append(TimeStamp.Ticks).Append(delimiter)
                .Append(Height).Append(delimiter)
                .Append(Width).Append(delimiter)
                .Append(Scale).Append(delimiter)
                .Append(Gain).Append(delimiter)
                .Append(Delay).Append(delimiter);
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Returns null for null or blank text. The line is split on commas, field 3 is parsed as a
        /// date and fields 4 to 6 as scale, gain and delay. Height and width come from the
        /// parameters, not from the line, and there must be at least 7 + height * width fields.
        /// </summary>
        public static Frame loadFromCSV(string s, int height, int width) {

            if (s == null || s.Trim().Length == 0) return null;
            string[] split = s.Split(',');
            DateTime date = DateTime.Parse(split[3]);

            double scale = double.Parse(split[4]);
            int gain = int.Parse(split[5]);
            int delay = int.Parse(split[6]);
            Frame frm = new Frame(width, height, date, gain, delay);
            frm.Scale = scale;
            // The cell values start at field 7, after the fields read as gain and delay. Each
            // value is converted to raw form by multiplying by scale and rounding half up.
            for (int i = 0, count = 7; i < height; i++)
                for (int j = 0; j < width; j++) {
                    // A value of 2.46 with scale 10 gives 24.6 + 0.5 = 25.1, which is stored as
                    // 25.
                    frm.data[i * width + j] = (ushort)(double.Parse(split[count]) * scale + 0.5);
                    count++;
                }
            return frm;
        }
        /// <summary>
        /// Finds the smallest rectangle holding every cell whose raw value is strictly above
        /// zeroThreshold. Cells at (2,1) and (4,3) give x 2, y 1, width 3 and height 3.
        /// </summary>
        public Rectangle getEnclosedRectangle(int zeroThreshold) {
            int minx = int.MaxValue;
            int miny = int.MaxValue;
            int maxx = int.MinValue;
            int maxy = int.MinValue;
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++) {
                    if (data[i * width + j] > zeroThreshold) {
                        if (i < miny) miny = i;
                        if (i > maxy) maxy = i;
                        if (j < minx) minx = j;
                        if (j > maxx) maxx = j;
                    }
                }
            return new Rectangle(minx, miny, maxx - minx + 1, maxy - miny + 1);
        }
        #region Unsorted
        public void clear() {
            Array.Clear(data, 0, data.Length);
        }

        /// <summary>
        /// Keeps only cells within a Manhattan distance of noiseNeighbour from some cell at or
        /// above noiseThreshold, and zeroes the rest. With noiseNeighbour 1 each strong cell keeps
        /// itself and its four edge neighbours, so weaker cells next to a strong one survive. With
        /// noiseNeighbour 0 only the strong cells remain.
        /// </summary>
        public void filterNoise(ushort noiseThreshold, int noiseNeighbour) {
            FrameMask clarificationMask = new FrameMask(Width, Height);
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    if (data[i * width + j] < noiseThreshold) continue;
                    int top = Math.Max(0, i - noiseNeighbour);
                    int bottom = Math.Min(Height - 1, i + noiseNeighbour);
                    int left = Math.Max(0, j - noiseNeighbour);
                    int right = Math.Min(Width - 1, j + noiseNeighbour);

                    for (int y = top; y <= bottom; y++)
                        for (int x = left; x <= right; x++) {
                            if (Math.Abs(i - y) + Math.Abs(j - x) > noiseNeighbour) continue;
                            clarificationMask.setMask(x, y, true);
                        }
                }
            applyMask(clarificationMask);
        }
        /// <summary>
        /// рабочая лошадь - считает статистику для заданной маски
        /// </summary>
        public FrameStat calcStat(FrameMask fm) {
            FrameStat stat = new FrameStat();
            int[] p = getTotalPressureAndNonZeroCount(fm);
            stat.NonZeroSenselsQt = p[1];
            stat.TotalPressure = new MeXValue(p[0] / Scale, this.Units);
            if (p[1] > 0)
                stat.AvgPressure = new MeXValue(p[0] / Scale / p[1], this.Units);
            else stat.AvgPressure = new MeXValue(0d, this.Units);
            stat.CenterOfGravity = getCenterOfGravity(fm);
            return stat;
        }
        /// <summary>
        /// Берет статистику по маске. Если статистика считалась ранее - отдает сохраненное значение
        /// </summary>
        public FrameStat getMaskStat(FrameMask dm) {
            // A cached value is returned when present, otherwise the value is computed and stored.
            // The lock is re-entrant on the same thread, so calling addMaskStat, which locks
            // again, does not block.
            if (isDirty) return null;
            FrameStat stat;
            lock (this.lockObject) { stat = Stats.ContainsKey(dm) ? Stats[dm] : addMaskStat(dm); }
            return stat;
        }
        /// <summary>
        /// Добавляет статистику по маске в кэш, если она там не сохранена
        /// Если фрейм грязный, статистики нет
        /// </summary>
        public FrameStat addMaskStat(FrameMask dm) {
            // The statistic is computed outside the lock and then stored, replacing any earlier
            // entry. No method that changes data clears this cache, so callers must set IsDirty or
            // call removeMaskStat after changing the cells.
            if (isDirty) return null;
            FrameStat stat = calcStat(dm);
            lock (this.lockObject) {
                if (!Stats.ContainsKey(dm))
                    Stats.Add(dm, stat);
                else Stats[dm] = stat;
            }
            return stat;
        }
        /// <summary>
        /// удаляет статистику по маске из кэша
        /// </summary>
        public void removeMaskStat(FrameMask dm) {
            lock (this.lockObject) { Stats.Remove(dm); }
        }
        /// <summary>
        /// Returns one raw sum per mask from FrameMask.getMasks, in the same order as its
        /// rectangles.
        /// </summary>
        public int[] getTotalPressure(bool splitByHeight, bool splitByWidth) {
            FrameMask[] masks = FrameMask.getMasks(Width, Height, splitByHeight, splitByWidth);
            int[] retvals = new int[masks.Length];
            for (int i = 0; i < masks.Length; i++) {
                retvals[i] = getTotalPressure(masks[i]);
            }
            return retvals;
        }

        /// <summary>Возвращает суммарное давление на матрицу</summary>
        /// <returns>Суммарное давление - целое число</returns>
        public int getTotalPressure() {
            int retval = 0;
            for (int i = 0; i < data.Length; i++)
                retval += data[i];
            return retval;
        }
        /// <summary>
        /// Element 0 is the sum of the positive cells and element 1 is their count. Zero cells add
        /// nothing, so element 0 equals getTotalPressure().
        /// </summary>
        public int[] getTotalPressureAndNonZeroCount() {
            int[] retval = new int[2];
            for (int i = 0; i < data.Length; i++) {
                if (data[i] > 0) {
                    retval[0] += data[i];
                    retval[1]++;
                }
            }
            return retval;
        }
        /// <summary>
        /// Same as the overload without a mask, limited to cells selected by fm, which must be at
        /// least as large as the frame.
        /// </summary>
        public int[] getTotalPressureAndNonZeroCount(FrameMask fm) {
            int[] retval = new int[2];
            for (int i = 0; i < Height; i++) {
                for (int j = 0; j < Width; j++) {
                    if (fm.getMask(j, i) && data[i * width + j] > 0) {
                        retval[0] += data[i * width + j];
                        retval[1]++;
                    }
                }
            }
            return retval;
        }
        /// <summary>Возвращает целочисленное давление по маске. Применяется
        /// только в том случае, когда работают сырыми данными</summary>
        /// <param name="m">Маска</param>
        /// <returns>Целочисленное давление по маске (сумма)</returns>
        public int getTotalPressure(FrameMask m) {
            int retval = 0;
            for (int i = 0; i < Height; i++) {
                for (int j = 0; j < Width; j++) {
                    if (m.getMask(j, i)) {
                        retval += data[i * width + j];
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// возвращает средний pressure по заданному кол-ву лучших сенселов с учетом скейла
        /// </summary>
        public double getAvgPressureOverMax(double maxPct) {
            int sensels = Width * Height;
            ushort[] maxPctArray = new ushort[sensels];
            for (int cur_y = 0, i = 0; cur_y < Height; cur_y++)
                for (int cur_x = 0; cur_x < Width; cur_x++, i++)
                    maxPctArray[i] = getData(cur_x, cur_y);

            Array.Sort(maxPctArray);
            int toGetCount = (int)(sensels * maxPct);
            double total = 0;
            for (int i = 0; i < toGetCount; i++) {
                total += maxPctArray[sensels - i - 1];
            }
            total /= Scale;
            return total / toGetCount;
        }
        /// <summary>Сдвиг данных на заданное количество строк и столбцов</summary>
        public void shiftData(int rowQt, int colQt) {
            // Content moves down by rowQt rows and right by colQt columns, and negative counts
            // move it up or left. Vacated cells become 0 and content moved past the edge is
            // dropped. With rowQt 1, row 0 becomes zeros and row 1 receives the old row 0.
            ushort[] newdata = new ushort[height * width];
            for (int tr = 0; tr < Height; tr++)
                for (int tc = 0; tc < Width; tc++) {
                    if (tr - rowQt >= 0 && tr - rowQt < Height
                        && tc - colQt >= 0 && tc - colQt < Width) {
                        newdata[tr * width + tc] = data[(tr - rowQt) * width + (tc - colQt)];
                    } else {
                        newdata[tr * width + tc] = 0;
                    }
                }
            Buffer.BlockCopy(newdata, 0, data, 0, Buffer.ByteLength(newdata));
        }
        public ushort getMinValue() {
            ushort ret = ushort.MaxValue;
            foreach (ushort n in data)
                if (n < ret) ret = n;
            // An empty frame gives 0.
            return data.Length > 0 ? ret : ushort.MinValue;
        }
        public ushort getMinValue(FrameMask fm) {
            // A null mask means the whole frame. If the mask selects no cell the result is 0, the
            // same as a real minimum of 0. The comparison uses <= so that a selected cell of 65535
            // still counts as found.
            if (fm == null) return getMinValue();
            ushort ret = ushort.MaxValue;
            bool found = false;
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    if (fm.getMask(i, j) && data[j * width + i] <= ret) {
                        ret = data[j * width + i];
                        found = true;
                    }
                }
            }
            return found ? ret : ushort.MinValue;
        }
        public ushort getMaxValue() {
            ushort ret = ushort.MinValue;
            foreach (ushort n in data)
                if (ret < n) ret = n;
            return ret;
        }
        public ushort getMaxValue(FrameMask fm) {
            // A null mask means the whole frame. The result is 0 when no cell is selected.
            if (fm == null) return getMaxValue();
            ushort ret = ushort.MinValue;
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    if (fm.getMask(i, j) && data[j * width + i] > ret) {
                        ret = data[j * width + i];
                    }
                }
            }
            return ret;
        }
        /// <summary>Применить маску</summary>
        public void applyMask(FrameMask fm) {
            // Zeroes every cell the mask does not select.
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    if (!fm.getMask(j, i))
                        data[i * width + j] = 0;
                }
        }
        /// <summary>Добавляет фрейм с учетом маски</summary>
        public void addFrameWithMask(Frame frm, FrameMask mask) {
            // Adds frm's raw values only at the selected cells. No size check is made, so both
            // frames and the mask must cover this frame's size.
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++)
                    if (mask.getMask(j, i))
                        data[i * width + j] += frm.data[i * width + j];
        }

        /// <summary>
        /// возвращает среднее значение вокруг каждой точки
        /// </summary>
        public Frame averageByNeighbors(SortedDictionary<int, int> cells) {
            // Each cell of the returned frame gets the integer mean, truncated, of its up to eight
            // neighbours, not counting the cell itself: corners use 3 neighbours and edge cells
            // use 5. Values are read from this frame and written to the clone, so new values never
            // feed into other cells. A corner with neighbours 10, 11 and 13 gets 34 / 3 = 11.
            Frame newFrame = (Frame)this.Clone();
            for (int i = 0; i < Width; i++)
                for (int j = 0; j < Height; j++) {
                    int sum = 0, k = 0;

                    if (i - 1 >= 0 && j - 1 >= 0) { sum += data[(j - 1) * Width + (i - 1)]; k++; }
                    if (i - 1 >= 0 && j + 1 < Height) { sum += data[(j + 1) * Width + (i - 1)]; k++; }
                    if (i + 1 < Width && j - 1 >= 0) { sum += data[(j - 1) * Width + (i + 1)]; k++; }
                    if (i + 1 < Width && j + 1 < Height) { sum += data[(j + 1) * Width + (i + 1)]; k++; }

                    if (i - 1 >= 0) { sum += data[j * Width + (i - 1)]; k++; }
                    if (j + 1 < Height) { sum += data[(j + 1) * Width + i]; k++; }
                    if (i + 1 < Width) { sum += data[j * Width + (i + 1)]; k++; }
                    if (j - 1 >= 0) { sum += data[(j - 1) * Width + i]; k++; }

                    newFrame.setData(i, j, (ushort)(sum / k));
                }
            return newFrame;
        }
        public Frame applyOffsetAndCut(Point location, Size size) {
            // When the cut covers the whole frame, this same instance is returned rather than a
            // copy.
            if (location.X == 0 && location.Y == 0 && size.Width == Width && size.Height == Height) return this;
            if (location.Y < 0 || location.Y + size.Height > Height ||
                location.X < 0 || location.X + size.Width > Width)
                throw new MxWrongFrameSizeException(string.Format("Invalid size:{0}x{1} x={2} y={3} Height:Width={4}:{5}",
                    size.Height, size.Width, location.X, location.Y, this.Height, this.Width), null);

            // The cut copy keeps the timestamp, gain, delay, Scale and Units, but not IsDirty,
            // Info or cached statistics.
            Frame frm = new Frame(size.Width, size.Height, this.TimeStamp, this.Gain, this.Delay);
            for (int i = 0; i < frm.Height; i++)
                for (int j = 0; j < frm.Width; j++)
                    frm.data[i * size.Width + j] = this.data[(location.Y + i) * width + (location.X + j)];
            frm.Scale = Scale;
            frm.Units = Units;
            return frm;
        }

        /// <summary>
        /// Rotated (0, 90, 180 or 270 degrees) and optionally mirrored copy, as PixelFrame does it.
        /// </summary>
        public IDataFrame transformFrame(int rotateDegree, bool flip) {
            // The size of the result is taken from the transformed frame. The new Frame is built
            // with default Scale and Units, so this frame's values for them are not carried over.
            IDataFrame t = new PixelFrame(width, height, data, TimeStamp, Gain, Delay).transformFrame(rotateDegree, flip);
            return new Frame(t.Width, t.Height, t.getData(), TimeStamp, Gain, Delay);
        }
        public RealPoint getCenterOfGravity() {
            Rectangle r = new Rectangle(0, 0, Width, Height);
            return getCenterOfGravity(r);
        }
        /// <summary>
        /// Returns the mean x and y of the selected cells weighted by their raw values. When every
        /// selected cell is 0, it returns the unweighted mean of their coordinates instead. Cells
        /// (0,0) = 1 and (2,0) = 3 give x = 6 / 4 = 1.5 and y = 0.
        /// </summary>
        public RealPoint getCenterOfGravity(FrameMask fm) {
            if (fm == null) return getCenterOfGravity();
            double deviderX = 0;
            double deviderY = 0;
            double deviderPressure = 0;
            int tmpx = 0;
            int tmpy = 0;
            int count = 0;
            for (int y = 0; y < Height; y++) {
                for (int x = 0; x < Width; x++) {
                    if (!fm.getMask(x, y)) continue;
                    int cur = data[y * width + x];
                    deviderX += cur * x;
                    deviderY += cur * y;
                    tmpx += x;
                    tmpy += y;
                    count++;

                    deviderPressure += cur;
                }
            }
            if (deviderPressure != 0) return new RealPoint(deviderX / deviderPressure, deviderY / deviderPressure);
            return new RealPoint(((double)tmpx) / count, ((double)tmpy) / count);
        }
        /// <summary>
        /// The rectangle must lie inside the frame. When all its cells are 0, the result is its
        /// centre by integer halving, so width 5 starting at x 0 gives x 2.
        /// </summary>
        public RealPoint getCenterOfGravity(Rectangle r) {
            double deviderX = 0;
            double deviderY = 0;
            double deviderPressure = 0;
            for (int y = r.Top; y < r.Bottom; y++) {
                for (int x = r.Left; x < r.Right; x++) {
                    int cur = data[y * width + x];
                    deviderX += cur * x;
                    deviderY += cur * y;

                    deviderPressure += cur;
                }
            }
            if (deviderPressure != 0) return new RealPoint(deviderX / deviderPressure, deviderY / deviderPressure);
            return new RealPoint(r.X + r.Width / 2, r.Y + r.Height / 2);
        }
        #endregion
    }
}
