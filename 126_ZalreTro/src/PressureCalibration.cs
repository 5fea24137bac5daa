/*
 * Converts raw sensor codes into pressure, reported as PSI, from a set of calibration frames: each
 * frame is a per-sensel code map recorded at a known pressure, held as the frame's scale. Every
 * constructor ends in BuildLookupTables, whether it starts from frames, CSV text, serialized data
 * or another calibration. BuildLookupTables sorts the frames into a zero frame, a positive curve,
 * a negative curve, mask frames and decay frames. initialize, run lazily by calibrate, turns each
 * curve into one code-to-pressure row per sensel. calibrate then maps every pixel through
 * MergeCodes, which keeps a running peak per sensel to choose between the two rows or blend them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ZalreTro;

[SerializationVersion(1)]
[ClassId("17F21F32-D289-4fb3-B048-051A2DACBE9C")]
internal sealed class PressureCalibration : IBrisaVoCalibration, IMxSerializable
{
	/// <summary>
	/// One lookup row per sensel, indexed y * width + x; each row is indexed by raw code and holds
	/// pressure times scaleFactor. It stays null until initialize runs and a positive curve exists.
	/// </summary>
	public ushort[][] PositiveCodes;

	/// <summary>
	/// Same layout as PositiveCodes, built from the negative curve.
	/// </summary>
	private ushort[][] negativeCodes;

	/// <summary>
	/// Positive frames in ascending pressure order; there may be one extra last slot that shares
	/// the negative curve's top frame.
	/// </summary>
	private ScaledDataFrame[] positiveFrames;

	private ScaledDataFrame[] negativeFrames;

	/// <summary>
	/// Baseline code per sensel: a frame with scale under 0.001, or an all-zero Offset frame made
	/// when no such frame exists.
	/// </summary>
	private ScaledDataFrame zeroFrame;

	/// <summary>
	/// The clear mask as it is stored in frames, so that it gets serialized along with the other
	/// frames.
	/// </summary>
	private ScaledDataFrame clearMaskFrame;

	private ScaledDataFrame saturationMaskFrame;

	/// <summary>
	/// Highest raw code seen at each sensel since the last initialize; MergeCodes reads and raises
	/// it on every calibrate call.
	/// </summary>
	private ushort[] peakCodes;

	private double maxPressure;

	private bool initialized;

	private List<ScaledDataFrame> frames;

	/// <summary>
	/// Multiplier from pressure to the stored ushort; at 100, a pressure of 12.34 is stored as
	/// 1234.
	/// </summary>
	private int scaleFactor;

	/// <summary>
	/// Configured in initialize; BuildLookupTables replaces it with a LogDecayFilter when decay
	/// frames are present.
	/// </summary>
	private IFrameProcessor processor;

	private BoolFrame clearMask;

	private BoolFrame saturationMask;

	private BoxCalibration boxCalibration;

	private string name;

	private DateTime calibrationDate;

	private string description;

	public PressureCalibration(ScaledDataFrame[] frames)
	{
		this.scaleFactor = 100;
		this.frames = new List<ScaledDataFrame>();
		// The frame references are copied into a list owned by this object, so mask frames can
		// later be added to it and removed from it without touching the caller's array.
		this.frames.AddRange(frames);
		this.BuildLookupTables();
	}

	public PressureCalibration(ScaledDataFrame[] frames, BoxCalibration box) : this(frames)
	{
		// With a null box the frames stay as they were given.
		this.SetBoxCalibration(box);
		if (this.GetBoxCalibration() == null)
		{
			return;
		}
		// Only frames still in RAW units go through the box calibration; frames already in other
		// units are left unchanged.
		foreach (ScaledDataFrame frame in this.frames)
		{
			if (frame.Units == BrisaVoDataUnits.RAW)
			{
				this.GetBoxCalibration().calibrate(frame);
			}
		}
	}

	protected PressureCalibration(MxSerializationInfo info, MxSerializationType type)
	{
		// Unlike the other constructors, this one takes the scale factor from the stored data
		// instead of fixing it at 100.
		this.scaleFactor = info.GetInt32(ResourceStrings.LookupString(1965464741));
		this.SetName(info.ContainsName(ResourceStrings.LookupString(1965463670)) ? info.GetString(ResourceStrings.LookupString(1965463670)) : null);
		// The frames are first read as a ScaledDataFrame array; if that cast fails, they are read
		// again as a PixelFrame array and each element is cast one by one.
		try
		{
			this.frames = new List<ScaledDataFrame>((ScaledDataFrame[])info.GetValue(ResourceStrings.LookupString(1965464752)));
		}
		catch (Exception)
		{
			this.frames = new List<ScaledDataFrame>();
			PixelFrame[] storedFrames = (PixelFrame[])info.GetValue(ResourceStrings.LookupString(1965464752));
			foreach (PixelFrame frame in storedFrames)
			{
				this.frames.Add((ScaledDataFrame)frame);
			}
		}
		if (info.ContainsName(ResourceStrings.LookupString(1965464711)))
		{
			this.SetBoxCalibration((BoxCalibration)info.GetValue(ResourceStrings.LookupString(1965464711)));
			// As in the public constructor, only raw stored frames go through the box calibration.
			foreach (ScaledDataFrame frame in this.frames)
			{
				if (frame.Units == BrisaVoDataUnits.RAW)
				{
					this.GetBoxCalibration().calibrate(frame);
				}
			}
		}
		// Runs after the optional box calibration, so it sorts the frames in their final state.
		this.BuildLookupTables();
	}

	/// <summary>
	/// Each frame is cloned, so the copy's frames and mask frames are separate objects; the box
	/// calibration is shared by reference, and the scale factor goes back to 100.
	/// </summary>
	protected PressureCalibration(PressureCalibration source)
	{
		this.SetName(source.Name);
		this.scaleFactor = 100;
		this.frames = new List<ScaledDataFrame>();
		foreach (ScaledDataFrame frame in source.frames)
		{
			this.frames.Add((ScaledDataFrame)frame.Clone());
		}
		this.SetBoxCalibration(source.GetBoxCalibration());
		this.BuildLookupTables();
	}

	/// <summary>
	/// FileShare.ReadWrite lets the file stay open for writing elsewhere while it is read; the name
	/// that ParseCsv set from the description is then replaced by the file name without its
	/// extension.
	/// </summary>
	public static PressureCalibration LoadFromFile(string path)
	{
		PressureCalibration result;
		using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			using (TextReader reader = new StreamReader(stream))
			{
				result = PressureCalibration.ParseCsv(reader);
			}
		}
		result.SetName(Path.GetFileNameWithoutExtension(path));
		return result;
	}

	public static PressureCalibration ParseCsv(TextReader reader)
	{
		List<ScaledDataFrame> frames = new List<ScaledDataFrame>();
		reader.ReadLine();
		// A second line with no comma throws IndexOutOfRangeException, and a missing line throws
		// NullReferenceException.
		string description = reader.ReadLine().Split(new char[]
		{
			','
		})[1];
		reader.ReadLine();
		string headerLine = reader.ReadLine();
		Dictionary<string, int> columns = new Dictionary<string, int>();
		string[] headers = headerLine.Split(new char[]
		{
			','
		});
		for (int i = 0; i < headers.Length; i++)
		{
			if (headers[i].Length > 0)
			{
				// Headers are stored upper-cased and trimmed, so " gain" becomes "GAIN"; a
				// repeated header makes Dictionary.Add throw ArgumentException.
				columns.Add(headers[i].ToUpper().Trim(), i);
			}
		}
		reader.ReadLine();
		string line;
		while ((line = reader.ReadLine()) != null)
		{
			if (line.Length > 0)
			{
				// Anything after the marker line is ignored.
				if (line.StartsWith(ResourceStrings.LookupString(1965465002)))
				{
					break;
				}
				frames.Add(ScaledDataFrame.Parse(line, columns));
			}
		}
		PressureCalibration calibration = new PressureCalibration(frames.ToArray());
		calibration.SetName(description);
		return calibration;
	}

	public static PressureCalibration LoadFromCsvFile(string path)
	{
		List<ScaledDataFrame> frames = new List<ScaledDataFrame>();
		FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		TextReader textReader = new StreamReader(fileStream);
		PressureCalibration result;
		try
		{
			textReader.ReadLine();
			string headerLine = textReader.ReadLine();
			Dictionary<string, int> columns = new Dictionary<string, int>();
			string[] headers = headerLine.Split(new char[]
			{
				','
			});
			for (int i = 0; i < headers.Length; i++)
			{
				if (headers[i].Length > 0)
				{
					columns.Add(headers[i].ToUpper().Trim(), i);
				}
			}
			textReader.ReadLine();
			string line;
			while ((line = textReader.ReadLine()) != null)
			{
				if (line.Length > 0)
				{
					frames.Add(ScaledDataFrame.Parse(line, columns));
				}
			}
			PressureCalibration calibration = new PressureCalibration(frames.ToArray());
			calibration.SetName(Path.GetFileNameWithoutExtension(path));
			result = calibration;
		}
		finally
		{
			// Closing the reader also closes the underlying file stream, even when parsing throws.
			textReader.Close();
		}
		return result;
	}

	public double CalibratedMinPressure
	{
		get
		{
			return 0.0;
		}
	}

	/// <summary>
	/// Maps each pressure unit to the data unit of the same name; any other value throws
	/// NotImplementedException.
	/// </summary>
	internal static BrisaVoDataUnits ToDataUnits(BrisaVoPressureUnits units)
	{
		BrisaVoPressureUnits brisaVoPressureUnits = units;
		switch (brisaVoPressureUnits)
		{
		case BrisaVoPressureUnits.kPa:
			return BrisaVoDataUnits.kPa;
		case BrisaVoPressureUnits.PSI:
			return BrisaVoDataUnits.PSI;
		case BrisaVoPressureUnits.mmHg:
			return BrisaVoDataUnits.mmHg;
		case BrisaVoPressureUnits.mmH2O:
			return BrisaVoDataUnits.mmH2O;
		case BrisaVoPressureUnits.atm:
			return BrisaVoDataUnits.atm;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Both history methods do nothing: this calibration keeps no frame history.
	/// </summary>
	public void clearHistory()
	{
	}

	public void addHistoricFrame(IDataFrame Frame)
	{
	}

	public void calibrate(IDataFrame Frame)
	{
		this.calibrate(Frame, new Point(0, 0));
	}

	/// <summary>
	/// p places the frame inside the calibration grid, so frame pixel (j, i) uses sensel (p.X + j,
	/// p.Y + i). The steps run in order: the tables are built if needed, the values are replaced in
	/// place, smoothing runs over the clear mask, and then scale and units are set.
	/// </summary>
	public void calibrate(IDataFrame Frame, Point p)
	{
		if (!this.initialized)
		{
			this.initialize();
		}
		// A frame that is not a PixelFrame throws InvalidCastException here.
		PixelFrame frame = (PixelFrame)Frame;
		for (int i = 0; i < Frame.Height; i++)
		{
			for (int j = 0; j < Frame.Width; j++)
			{
				// MergeCodes also raises the sensel's stored peak, so calibrating the same frame
				// twice can give different results.
				frame.setData(j, i, this.MergeCodes(p.X + j, p.Y + i, frame.getData(j, i)));
			}
		}
		if (this.GetClearMask() != null)
		{
			frame.SmoothMasked(this.GetClearMask());
		}
		// Records that the stored values are pressures multiplied by scaleFactor.
		frame.SetScale(this.scaleFactor);
		frame.SetUnits(PressureCalibration.ToDataUnits(this.CalibratedUnits));
	}

	/// <summary>
	/// Returns the shared gain of all frames, or -1 when there are no frames or any two frames
	/// differ.
	/// </summary>
	public int CalibratedGain
	{
		get
		{
			if (this.frames == null || this.frames.Count == 0)
			{
				return -1;
			}
			int gain = this.frames[0].Gain;
			for (int i = 1; i < this.frames.Count; i++)
			{
				if (this.frames[i].Gain != gain)
				{
					return -1;
				}
			}
			return gain;
		}
	}

	public int CalibratedBytesPerSensel
	{
		get
		{
			return 2;
		}
	}

	/// <summary>
	/// Same rule as CalibratedGain, applied to Delay.
	/// </summary>
	public int CalibratedDelay
	{
		get
		{
			if (this.frames == null || this.frames.Count == 0)
			{
				return -1;
			}
			int delay = this.frames[0].Delay;
			for (int i = 1; i < this.frames.Count; i++)
			{
				if (this.frames[i].Delay != delay)
				{
					return -1;
				}
			}
			return delay;
		}
	}

	/// <summary>
	/// Taken from the first frame, so with no frames this throws, as does every method that uses
	/// Size.
	/// </summary>
	public Size Size
	{
		get
		{
			return new Size(this.frames[0].Width, this.frames[0].Height);
		}
	}

	public BrisaVoPressureUnits CalibratedUnits
	{
		get
		{
			return BrisaVoPressureUnits.PSI;
		}
	}

	public double CalibratedMaxPressure
	{
		get
		{
			return this.maxPressure;
		}
	}

	public BoxCalibration GetBoxCalibration()
	{
		return this.boxCalibration;
	}

	private void SetBoxCalibration(BoxCalibration box)
	{
		this.boxCalibration = box;
	}

	public DateTime CalibrationDate
	{
		get
		{
			return this.calibrationDate;
		}
	}

	private void SetCalibrationDate(DateTime date)
	{
		this.calibrationDate = date;
	}

	public string Description
	{
		get
		{
			return this.description;
		}
	}

	public void SetDescription(string value)
	{
		this.description = value;
	}

	public IFrameProcessor GetProcessor()
	{
		return this.processor;
	}

	/// <summary>
	/// Clearing initialized makes the next calibrate rebuild every lookup row, reset the peaks and
	/// configure the new processor.
	/// </summary>
	public void SetProcessor(IFrameProcessor value)
	{
		this.processor = value;
		this.initialized = false;
	}

	public BrisaVoDataUnits CalibrationDataUnits
	{
		get
		{
			return BrisaVoDataUnits.Calibrated;
		}
	}

	public int GetFrameCount()
	{
		if (this.frames != null)
		{
			return this.frames.Count;
		}
		return 0;
	}

	public PixelFrame GetFrame(int index)
	{
		return this.frames[index];
	}

	public string CalibrationType
	{
		get
		{
			return null;
		}
	}

	public string CalibrationVersion
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// A deep copy built by the copy constructor; Duplicate, by contrast, shares the frame objects.
	/// </summary>
	public IBrisaVoCalibration CloneCalibration()
	{
		return new PressureCalibration(this);
	}

	public string Name
	{
		get
		{
			return this.name;
		}
	}

	public void SetName(string value)
	{
		this.name = value;
	}

	/// <summary>
	/// Mask frames are written with the rest, since they live in the frames list; the box
	/// calibration is written only when set, which matches the ContainsName check when it is read
	/// back.
	/// </summary>
	public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
	{
		info.AddValue(ResourceStrings.LookupString(1965464741), this.scaleFactor);
		info.AddValue(ResourceStrings.LookupString(1965464752), this.frames.ToArray());
		info.AddValue(ResourceStrings.LookupString(1965465048), this.Description);
		info.AddValue(ResourceStrings.LookupString(1965463670), this.Name);
		if (this.GetBoxCalibration() != null)
		{
			info.AddValue(ResourceStrings.LookupString(1965464711), this.GetBoxCalibration());
		}
	}

	/// <summary>
	/// Both tables are null until initialize has run.
	/// </summary>
	internal ushort[][] GetCodes(bool positive)
	{
		if (!positive)
		{
			return this.negativeCodes;
		}
		return this.PositiveCodes;
	}

	/// <summary>
	/// The frame objects are shared with this instance; only the list is new. The current scale
	/// factor and box calibration are kept.
	/// </summary>
	public PressureCalibration Duplicate()
	{
		PressureCalibration copy = new PressureCalibration(this.frames.ToArray());
		copy.scaleFactor = this.scaleFactor;
		copy.SetName(this.Name);
		copy.SetBoxCalibration(this.GetBoxCalibration());
		return copy;
	}

	public BoolFrame GetClearMask()
	{
		return this.clearMask;
	}

	/// <summary>
	/// A null mask removes both the mask and its stored frame. Otherwise the size must match, a
	/// ClearMask frame is created and appended to frames once, and its pixels are rewritten each
	/// time.
	/// </summary>
	public void SetClearMask(BoolFrame mask)
	{
		if (mask == null)
		{
			this.clearMask = null;
			if (this.clearMaskFrame != null)
			{
				this.frames.Remove(this.clearMaskFrame);
				this.clearMaskFrame = null;
			}
			return;
		}
		if (mask.GetWidth() != this.Size.Width || mask.GetHeight() != this.Size.Height)
		{
			throw new MxWrongFrameSizeException(ResourceStrings.LookupString(1965464817));
		}
		this.clearMask = new BoolFrame(mask);
		if (this.clearMaskFrame == null)
		{
			this.clearMaskFrame = new ScaledDataFrame(this.Size.Width, this.Size.Height, new ushort[this.Size.Width * this.Size.Height], 1.0, FrameType.ClearMask, 1.0, 1, 1);
			this.frames.Add(this.clearMaskFrame);
		}
		for (int i = 0; i < this.clearMaskFrame.Width; i++)
		{
			for (int j = 0; j < this.clearMaskFrame.Height; j++)
			{
				// Stored inverted: 0 where the mask is set and 1 where it is clear.
				this.clearMaskFrame.setData(i, j, this.clearMask.GetPixel(i, j) ? (ushort)0 : (ushort)1);
			}
		}
	}

	public BoolFrame GetSaturationMask()
	{
		return this.saturationMask;
	}

	/// <summary>
	/// Same as SetClearMask, except that pixels are stored uninverted and only set pixels are
	/// written; pixels where the mask is false keep whatever value the frame already held.
	/// </summary>
	public void SetSaturationMask(BoolFrame mask)
	{
		if (mask == null)
		{
			this.saturationMask = null;
			if (this.saturationMaskFrame != null)
			{
				this.frames.Remove(this.saturationMaskFrame);
				this.saturationMaskFrame = null;
			}
			return;
		}
		if (mask.GetWidth() != this.Size.Width || mask.GetHeight() != this.Size.Height)
		{
			throw new MxWrongFrameSizeException(ResourceStrings.LookupString(1965464817));
		}
		this.saturationMask = new BoolFrame(mask);
		if (this.saturationMaskFrame == null)
		{
			this.saturationMaskFrame = new ScaledDataFrame(this.Size.Width, this.Size.Height, new ushort[this.Size.Width * this.Size.Height], 1.0, FrameType.SaturationMask, 1.0, 1, 1);
			this.frames.Add(this.saturationMaskFrame);
		}
		for (int i = 0; i < this.saturationMaskFrame.Width; i++)
		{
			for (int j = 0; j < this.saturationMaskFrame.Height; j++)
			{
				if (this.saturationMask.GetPixel(i, j))
				{
					this.saturationMaskFrame.setData(i, j, 1);
				}
			}
		}
	}

	/// <summary>
	/// Clears the curves, the masks and the initialized flag, then sorts every frame by type. Curve
	/// frames are keyed by pressure, so each curve comes out in ascending order, and the first
	/// frame at a given pressure wins. Frames of any other type are ignored.
	/// </summary>
	private void BuildLookupTables()
	{
		List<ScaledDataFrame> decayFrames = new List<ScaledDataFrame>();
		SortedDictionary<double, ScaledDataFrame> positive = new SortedDictionary<double, ScaledDataFrame>();
		SortedDictionary<double, ScaledDataFrame> negative = new SortedDictionary<double, ScaledDataFrame>();
		double maxPositive = 0.0;
		double maxNegative = 0.0;
		this.zeroFrame = null;
		this.positiveFrames = null;
		this.negativeFrames = null;
		// Clearing the masks first means the duplicate checks below only see masks found during
		// this pass.
		this.SetSaturationMask(null);
		this.SetClearMask(null);
		this.initialized = false;
		for (int i = 0; i < this.frames.Count; i++)
		{
			ScaledDataFrame frame = this.frames[i];
			if (frame.GetFrameType() == FrameType.ClearMask)
			{
				if (this.GetClearMask() != null)
				{
					throw new IncompatibleCalibrationException(ResourceStrings.LookupString(1965464714));
				}
				// Setting the field before calling SetClearMask makes it reuse this frame instead
				// of appending a new mask frame to the list being looped over.
				this.clearMaskFrame = frame;
				// The stored frame holds the inverse of what GetClearMask returns, so it is
				// inverted before it is set.
				BoolFrame storedMask = new BoolFrame(frame);
				storedMask.Invert();
				this.SetClearMask(storedMask);
			}
			else if (frame.GetFrameType() == FrameType.SaturationMask)
			{
				if (this.GetSaturationMask() != null)
				{
					throw new IncompatibleCalibrationException(ResourceStrings.LookupString(1965464904));
				}
				this.saturationMaskFrame = frame;
				this.SetSaturationMask(new BoolFrame(frame));
			}
			else
			{
				// A Positive or Negative frame with a near-zero pressure becomes the zero frame;
				// if there are several, the last one wins.
				if (frame.GetScale() < 0.001 && (frame.GetFrameType() == FrameType.Positive || frame.GetFrameType() == FrameType.Negative))
				{
					this.zeroFrame = frame;
					continue;
				}
				if (frame.GetFrameType() == FrameType.Positive)
				{
					if (frame.GetScale() > maxPositive)
					{
						maxPositive = frame.GetScale();
					}
					if (!positive.ContainsKey(frame.GetScale()))
					{
						positive.Add(frame.GetScale(), frame);
					}
				}
				else if (frame.GetFrameType() == FrameType.Negative)
				{
					if (frame.GetScale() > maxNegative)
					{
						maxNegative = frame.GetScale();
					}
					if (!negative.ContainsKey(frame.GetScale()))
					{
						negative.Add(frame.GetScale(), frame);
					}
				}
				else if (frame.GetFrameType() == FrameType.Decay)
				{
					decayFrames.Add(frame);
				}
			}
		}
		if (this.zeroFrame == null)
		{
			// The fallback uses the first frame's Scale, so it needs at least one frame.
			ushort[] data = new ushort[this.Size.Height * this.Size.Width];
			this.zeroFrame = new ScaledDataFrame(this.Size.Width, this.Size.Height, data, this.frames[0].Scale, FrameType.Offset, 0.0, 0, 0);
		}
		if (positive.Count > 0)
		{
			// The curve with the lower top pressure gets one extra slot, filled below with the
			// other curve's top frame. For example, with positive frames at 10, 20 and 30 and
			// negative frames at 10 and 20, the negative array gets length 3 and ends with the 30
			// frame. With equal tops, neither curve gets an extra slot.
			this.positiveFrames = new ScaledDataFrame[maxPositive >= maxNegative ? positive.Count : positive.Count + 1];
			positive.Values.CopyTo(this.positiveFrames, 0);
		}
		if (negative.Count > 0)
		{
			this.negativeFrames = new ScaledDataFrame[maxPositive > maxNegative ? negative.Count + 1 : negative.Count];
			negative.Values.CopyTo(this.negativeFrames, 0);
		}
		if (this.positiveFrames != null && this.negativeFrames != null)
		{
			if (maxPositive > maxNegative)
			{
				this.negativeFrames[this.negativeFrames.Length - 1] = this.positiveFrames[this.positiveFrames.Length - 1];
			}
			else if (maxPositive < maxNegative)
			{
				this.positiveFrames[this.positiveFrames.Length - 1] = this.negativeFrames[this.negativeFrames.Length - 1];
			}
		}
		this.maxPressure = Math.Max(maxPositive, maxNegative);
		if (decayFrames.Count > 0)
		{
			this.processor = new LogDecayFilter(decayFrames.ToArray());
		}
	}

	/// <summary>
	/// Returns 0 at once while initialized. Otherwise it resets every peak to zero and builds a
	/// lookup row for each sensel of each curve that exists. It then hands GetCodeForPressure to
	/// the processor as its sample source.
	/// </summary>
	public int initialize()
	{
		if (this.initialized)
		{
			return 0;
		}
		this.peakCodes = new ushort[this.Size.Width * this.Size.Height];
		if (this.positiveFrames != null)
		{
			this.PositiveCodes = new ushort[this.Size.Width * this.Size.Height][];
			for (int row = 0; row < this.Size.Height; row++)
			{
				for (int column = 0; column < this.Size.Width; column++)
				{
					// The index row * width + column matches the y * width + x that MergeCodes
					// uses.
					this.PositiveCodes[row * this.Size.Width + column] = this.GetLookupRow(column, row, true);
				}
			}
		}
		if (this.negativeFrames != null)
		{
			this.negativeCodes = new ushort[this.Size.Width * this.Size.Height][];
			for (int row = 0; row < this.Size.Height; row++)
			{
				for (int column = 0; column < this.Size.Width; column++)
				{
					this.negativeCodes[row * this.Size.Width + column] = this.GetLookupRow(column, row, false);
				}
			}
		}
		this.initialized = true;
		if (this.processor != null)
		{
			this.processor.Configure(new SampleProvider(this.GetCodeForPressure), this.Size);
		}
		return 0;
	}

	/// <summary>
	/// Builds the code-to-pressure row for one sensel. Its length is the top frame's code + 1, and
	/// entries below the zero frame's code stay 0. Between two frames the row interpolates
	/// linearly, from lower code and pressure to upper code and pressure.
	/// </summary>
	public ushort[] GetLookupRow(int x, int y, bool positive)
	{
		ScaledDataFrame[] curve = positive ? this.positiveFrames : this.negativeFrames;
		if (curve == null)
		{
			return null;
		}
		ScaledDataFrame top = curve[curve.Length - 1];
		ushort topCode = top.getData(x, y);
		ushort[] row = new ushort[topCode + 1];
		ScaledDataFrame lower = this.zeroFrame;
		IEnumerator enumerator = curve.GetEnumerator();
		enumerator.MoveNext();
		ScaledDataFrame upper = (ScaledDataFrame)enumerator.Current;
		// Skips frames whose code at this sensel is not above the zero code; if every frame is
		// skipped, the last frame becomes the upper one.
		while (upper.getData(x, y) <= this.zeroFrame.getData(x, y))
		{
			if (!enumerator.MoveNext())
			{
				break;
			}
			upper = (ScaledDataFrame)enumerator.Current;
		}
		ushort upperCode = upper.getData(x, y);
		ushort lowerCode = lower.getData(x, y);
		double lowerPressure = lower.GetScale();
		double pressureSpan = upper.GetScale() - lowerPressure;
		double codeSpan = upperCode - lowerCode;
		double slope = pressureSpan / codeSpan;
		for (int code = this.zeroFrame.getData(x, y); code <= topCode; code++)
		{
			// When the code reaches the upper frame, that frame becomes the lower one, and upper
			// advances until the code gap is at least twice the pressure gap. Example: lower is at
			// 10 with code 200; a frame at 12 with code 203 is skipped because 3 < 4; a frame at
			// 15 with code 260 is accepted because 60 ≥ 10, giving a slope of 5/60.
			if (upperCode <= code && !object.ReferenceEquals(upper, top))
			{
				lower = upper;
				while (object.ReferenceEquals(upper, lower) || upper.getData(x, y) - lower.getData(x, y) < (upper.GetScale() - lower.GetScale()) * 2.0)
				{
					if (!enumerator.MoveNext())
					{
						break;
					}
					upper = (ScaledDataFrame)enumerator.Current;
				}
				upperCode = upper.getData(x, y);
				lowerCode = lower.getData(x, y);
				lowerPressure = lower.GetScale();
				pressureSpan = upper.GetScale() - lowerPressure;
				codeSpan = upperCode - lowerCode;
				slope = codeSpan > 0.0 ? pressureSpan / codeSpan : 0.0;
			}
			// Adding 0.5 rounds to the nearest value. Example: with the pair above, code 230 gives
			// (10 + 30 × 5/60) × 100 + 0.5 = 1250.5, stored as 1250.
			row[code] = (ushort)((lowerPressure + (code - lowerCode) * slope) * this.scaleFactor + 0.5);
		}
		return row;
	}

	/// <summary>
	/// Maps one raw code to a scaled pressure. When only one curve exists, its row is used with the
	/// code clamped to the row. With both curves, a reading at or above the sensel's peak raises
	/// the peak and uses the positive row. A lower reading is blended from the two rows.
	/// </summary>
	internal ushort MergeCodes(int x, int y, ushort raw)
	{
		int index = y * this.Size.Width + x;
		// A missing table gives a null row; with both rows null the code is 0.
		ushort[] negativeRow = this.negativeCodes == null ? null : this.negativeCodes[index];
		ushort[] positiveRow = this.PositiveCodes == null ? null : this.PositiveCodes[index];
		if (negativeRow == null && positiveRow == null)
		{
			return 0;
		}
		if (negativeRow == null)
		{
			return positiveRow[Math.Max(0, Math.Min((int)raw, positiveRow.Length - 1))];
		}
		if (positiveRow == null)
		{
			return negativeRow[Math.Max(0, Math.Min((int)raw, negativeRow.Length - 1))];
		}
		// Each peak starts at 0 after initialize, so the first reading at a sensel always takes
		// the positive row.
		if (this.peakCodes[index] <= raw)
		{
			this.peakCodes[index] = raw;
			return positiveRow[Math.Max(0, Math.Min((int)raw, positiveRow.Length - 1))];
		}
		ushort negativeValue = negativeRow[Math.Max(0, Math.Min((int)raw, negativeRow.Length - 1))];
		if (negativeValue == 0)
		{
			return 0;
		}
		int peak = this.peakCodes[index];
		if (raw >= positiveRow.Length)
		{
			return positiveRow[positiveRow.Length - 1];
		}
		// Integer arithmetic throughout. Example: with raw 50, a positive row length of 401 and
		// peak 200, the index is 50 × 400 / 200 = 100. If positiveRow[200] = 1500,
		// negativeRow[100] = 600 and the last negative value is 2400, the result is 1500 × 600 /
		// 2400 = 375.
		int scaledIndex = (int)(raw * (positiveRow.Length - 1) / peak + 0.5);
		ushort negativeAtIndex = negativeRow[Math.Max(0, Math.Min(scaledIndex, negativeRow.Length - 1))];
		return (ushort)(positiveRow[Math.Max(0, Math.Min(peak, positiveRow.Length - 1))] * negativeAtIndex / negativeRow[negativeRow.Length - 1]);
	}

	/// <summary>
	/// The inverse lookup: it finds the raw code for a pressure at one sensel by linear
	/// interpolation between curve frames, with each frame's code divided by its Scale. It uses the
	/// positive curve, or the negative one when no positive curve exists. Pressures above the top
	/// frame return the top frame's code. Example: with frames at 10 (code 300) and 20 (code 500),
	/// both at Scale 1, a pressure of 15 gives 300 + 200 × 5/10 = 400.
	/// </summary>
	public ushort GetCodeForPressure(int x, int y, double pressure)
	{
		if (pressure == 0.0)
		{
			return this.zeroFrame.getData(x, y);
		}
		ScaledDataFrame[] curve = this.positiveFrames == null ? this.negativeFrames : this.positiveFrames;
		int index = 0;
		while (index < curve.Length && curve[index].GetScale() < pressure)
		{
			index++;
		}
		if (index == curve.Length)
		{
			return curve[curve.Length - 1].getData(x, y);
		}
		double lowerPressure;
		double lowerValue;
		// Below the first frame the zero frame stands in, at pressure 0.
		if (index == 0)
		{
			lowerPressure = 0.0;
			lowerValue = this.zeroFrame == null ? 0.0 : this.zeroFrame.getData(x, y) / this.zeroFrame.Scale;
		}
		else
		{
			lowerPressure = curve[index - 1].GetScale();
			lowerValue = curve[index - 1].getData(x, y) / curve[index - 1].Scale;
		}
		double upperValue = curve[index].getData(x, y) / curve[index].Scale;
		double upperPressure = curve[index].GetScale();
		return (ushort)(lowerValue + (upperValue - lowerValue) * (pressure - lowerPressure) / (upperPressure - lowerPressure));
	}

	/// <summary>
	/// Like GetCodeForPressure, but the caller picks the curve and a missing curve throws
	/// MxInvalidValueException. Codes are interpolated without dividing by Scale, and the cast
	/// truncates the result.
	/// </summary>
	public ushort GetCheckedCodeForPressure(int x, int y, double pressure, bool positive)
	{
		if (pressure == 0.0)
		{
			return this.zeroFrame.getData(x, y);
		}
		ScaledDataFrame[] curve = positive ? this.positiveFrames : this.negativeFrames;
		if (curve == null)
		{
			throw new MxInvalidValueException(string.Format(ResourceStrings.LookupString(1965464843), positive ? ResourceStrings.LookupString(1965465041) : ResourceStrings.LookupString(1965465036), x, y));
		}
		int index = 0;
		while (index < curve.Length && curve[index].GetScale() < pressure)
		{
			index++;
		}
		if (index == curve.Length)
		{
			return curve[curve.Length - 1].getData(x, y);
		}
		double lowerPressure;
		ushort lowerCode;
		if (index == 0)
		{
			lowerPressure = 0.0;
			lowerCode = this.zeroFrame == null ? (ushort)0 : this.zeroFrame.getData(x, y);
		}
		else
		{
			lowerPressure = curve[index - 1].GetScale();
			lowerCode = curve[index - 1].getData(x, y);
		}
		ushort upperCode = curve[index].getData(x, y);
		double upperPressure = curve[index].GetScale();
		return (ushort)(lowerCode + (upperCode - lowerCode) * (pressure - lowerPressure) / (upperPressure - lowerPressure));
	}
}
