/*
 * Builds design-time data for the COG data box. Weight fractions and foot angles are random, the
 * COG path is parsed from an embedded text resource, and one pressure frame is parsed from a
 * constant string. The constructor fills CogPathData first because the pressure layout and the
 * stance both read its dimensions. Random values come from one static generator, and path
 * coordinates are parsed with a fixed culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TelnoRen.Common.Units;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class DataBoxCOGDesignVM : BaseDataBoxDesignVM, IDataBoxCOGVM
	{
		private int _snapColorLevels;
		private float _useColorSnapping;
		/// <summary>
		/// The trail length starts at 1000 ms (one second), and MaxTrailDuration returns it until a
		/// setter replaces it.
		/// </summary>
		private TimeSpan _maxTrailDuration = TimeSpan.FromMilliseconds(1000);

		public DataBoxCOGDesignVM()
		{
			IsPressureViewChecked = true;

			// Both fractions are drawn independently from [0, 1), so they need not sum to one; for
			// example, 0.3 and 0.9 can appear together.
			WeightDistributionLeftFootFraction = R.NextDouble();
			WeightDistributionRightFootFraction = R.NextDouble();

			// The "0%" format multiplies by 100 and rounds to a whole percent, so 0.456 becomes
			// "46%".
			WeightPercentageLeftFootText = String.Format("{0:0%}", WeightDistributionLeftFootFraction);
			WeightPercentageRightFootText = String.Format("{0:0%}", WeightDistributionRightFootFraction);

			// Next(5, 50) returns a whole number from 5 to 49, which goes through SIDistance and
			// back to centimetres before " cm" is appended.
			StanceWidth = SIDistance.FromCentimeters(R.Next(5, 50)).Centimeters+ " cm";

			// The resource is split into lines on '\n' and each line on commas. Every line needs
			// at least three fields: x and y in metres, read with the en-us culture, then a
			// timestamp read by TimeSpan.Parse with the current culture.
			string rawCogData = FileHelper.GetResourceFileString(Assembly.GetExecutingAssembly(), "Data.CogData.txt");
			string[] lines = rawCogData.Split('\n');
			var splitLines = lines.Select(a => a.Split(','));
			// ToList runs the parse once, so PointSamples, First and Last below all use the same
			// list instead of re-parsing the resource.
			var samples = splitLines.Select(a =>
			                                {
			                                	var point2d = new SIDistance2D(SIDistance.FromMeters(double.Parse(a[0], TestDataCulture)), SIDistance.FromMeters(double.Parse(a[1], TestDataCulture)));
												TimeSpan timestamp = TimeSpan.Parse(a[2]);
			                                	return new COGPointSample(point2d, timestamp);
			                                }).ToList();

			// Start and end times come from the first and last lines, so the resource is expected
			// in time order. The 0.98 by 0.5 metre area set here is reused by the pressure layout
			// and the stance below, which is why the path is built first.
			CogPathData = new COGPathVisualData
			{
				Dimensions = SIDistance2D.FromMeters(0.98, 0.5),
				PointSamples = samples,
				DoPreCacheData = true,
				PathStartTime = samples.First().Timestamp,
				PathEndTime = samples.Last().Timestamp
			};

			// Each '*'-separated cell holds two points and an integer value joined by '-'. For
			// example, the first cell yields points (0.68621875, 0.36675) and (0.7008125,
			// 0.38134375) with value 708. Because '-' separates fields, no coordinate in the
			// string may be negative.
			var cells = PressureFrame.Split('*').Select(cell => cell.Split('-')).Select(d => new PressureDataVisualFrameCellSample
			                                                                                 {
																								RealBounds = new SIRectangle(SIDistance2D.Parse(d[0]), SIDistance2D.Parse(d[1])),
			                                                                                 	Value = int.Parse(d[2])
			                                                                                 });
			var frameData = new PressureDataVisualFrameData(cells);
			// All parsed cells go into one frame at PlaybackPosition. The layout is given 32 and
			// 64 together with the path's area, and normalisation over all samples and pre-caching
			// are both switched on.
			Pressure = new PressureVisualHostData
			           {
							Layout = new PressureDataLayout(32, 64, CogPathData.Dimensions),
			           		NormalizeColorRangeOnAllSamples = true,
			           		PreCacheData = true,
							PresentationData = new List<PressureDataVisualFrame>
			                                                                     	{
			                                                                     		new PressureDataVisualFrame(PlaybackPosition, frameData)
			                                                                     	}
			           };

			// Foot angles are random in [0, 20), while the foot centres are fixed points inside
			// the same 0.98 by 0.5 metre area.
			Stance = new StanceVisualData
			         {
			         	Dimensions = CogPathData.Dimensions,
			         	LeftFootAngle = R.NextDouble() * 20,
			         	RightFootAngle = R.NextDouble() * 20,
						LeftFootCenter = SIDistance2D.FromMeters(0.2675125, 0.16718046875),
						RightFootCenter = SIDistance2D.FromMeters(0.702916404462242, 0.175778925915332)
			         };

			SnapColorLevels = 50;
			UseColorSnapping = 0;
		}

		public PressureVisualHostData Pressure { get; private set; }
		public double WeightDistributionLeftFootFraction { get; private set; }
		public double WeightDistributionRightFootFraction { get; private set; }
		public string WeightPercentageLeftFootText { get; private set; }
		public string WeightPercentageRightFootText { get; private set; }
		public COGPathVisualData CogPathData { get; set; }
		public bool IsPressureViewChecked { get; set; }
		public string StanceWidth { get; private set; }
		public StanceVisualData Stance { get; private set; }

		public TimeSpan MaxTrailDuration
		{
			get { return _maxTrailDuration; }
			set { _maxTrailDuration = value; }
		}

		/// <summary>
		/// Always true, so views bound to this flag treat the random stance as valid.
		/// </summary>
		public bool IsStanceDataValid
		{
			get { return true; }
		}

		public bool IsCopAndTrailVisible { get; set; }

		public int SnapColorLevels
		{
			get { return _snapColorLevels; }
			set { _snapColorLevels = value; }
		}

		public float UseColorSnapping
		{
			get { return _useColorSnapping; }
			set { _useColorSnapping = value; }
		}

		/// <summary>
		/// One static generator is shared by every instance, so all random values here come from a
		/// single sequence.
		/// </summary>
		private static readonly Random R = new Random();
		/// <summary>
		/// The fixed culture makes a value such as "0.5" parse as one half regardless of the
		/// machine's regional settings.
		/// </summary>
		private static readonly CultureInfo TestDataCulture = CultureInfo.CreateSpecificCulture("en-us"); 

		/// <summary>
		/// Cell data for the single pressure frame parsed in the constructor; any change must keep
		/// the "x,y-x,y-value" layout per cell and the '*' between cells.
		/// </summary>
		private const string PressureFrame = "0.68621875,0.36675-0.7008125,0.38134375-708*0.7008125,0.36675-0.71540625,0.38134375-1670*0.71540625,0.36675-0.73,0.38134375-1560*0.68621875,0.35215625-0.7008125,0.36675-1612*0.7008125,0.35215625-0.71540625,0.36675-1834*0.71540625,0.35215625-0.73,0.36675-1432*0.671625,0.3375625-0.68621875,0.35215625-1354*0.68621875,0.3375625-0.7008125,0.35215625-1890*0.7008125,0.3375625-0.71540625,0.35215625-2126*0.71540625,0.3375625-0.73,0.35215625-1448*0.671625,0.32296875-0.68621875,0.3375625-1580*0.68621875,0.32296875-0.7008125,0.3375625-1958*0.7008125,0.32296875-0.71540625,0.3375625-2002*0.71540625,0.32296875-0.73,0.3375625-840*0.671625,0.308375-0.68621875,0.32296875-1178*0.68621875,0.308375-0.7008125,0.32296875-1618*0.7008125,0.308375-0.71540625,0.32296875-1084*0.68621875,0.29378125-0.7008125,0.308375-1262*0.7008125,0.29378125-0.71540625,0.308375-1070*0.7008125,0.2791875-0.71540625,0.29378125-722*0.17703125,0.20621875-0.191625,0.2208125-728*0.20621875,0.20621875-0.2208125,0.2208125-866*0.17703125,0.191625-0.191625,0.20621875-1342*0.191625,0.191625-0.20621875,0.20621875-1994*0.20621875,0.191625-0.2208125,0.20621875-1538*0.17703125,0.17703125-0.191625,0.191625-998*0.191625,0.17703125-0.20621875,0.191625-2166*0.20621875,0.17703125-0.2208125,0.191625-2076*0.2208125,0.17703125-0.23540625,0.191625-1020*0.23540625,0.17703125-0.25,0.191625-926*0.191625,0.1624375-0.20621875,0.17703125-2042*0.20621875,0.1624375-0.2208125,0.17703125-2012*0.2208125,0.1624375-0.23540625,0.17703125-1482*0.23540625,0.1624375-0.25,0.17703125-1124*0.191625,0.14784375-0.20621875,0.1624375-680*0.20621875,0.14784375-0.2208125,0.1624375-2050*0.2208125,0.14784375-0.23540625,0.1624375-1932*0.23540625,0.14784375-0.25,0.1624375-1024*0.20621875,0.13325-0.2208125,0.14784375-698*0.2208125,0.13325-0.23540625,0.14784375-1544*0.23540625,0.13325-0.25,0.14784375-1226*0.25,0.13325-0.26459375,0.14784375-800*0.25,0.11865625-0.26459375,0.13325-664*0.26459375,0.11865625-0.2791875,0.13325-666*0.2791875,0.11865625-0.29378125,0.13325-1290*0.29378125,0.11865625-0.308375,0.13325-1884*0.23540625,0.1040625-0.25,0.11865625-1354*0.25,0.1040625-0.26459375,0.11865625-2000*0.26459375,0.1040625-0.2791875,0.11865625-1758*0.2791875,0.1040625-0.29378125,0.11865625-2056*0.29378125,0.1040625-0.308375,0.11865625-2052*0.308375,0.1040625-0.32296875,0.11865625-1676*0.23540625,0.08946875-0.25,0.1040625-1862*0.25,0.08946875-0.26459375,0.1040625-2274*0.26459375,0.08946875-0.2791875,0.1040625-2110*0.2791875,0.08946875-0.29378125,0.1040625-2432*0.29378125,0.08946875-0.308375,0.1040625-2122*0.308375,0.08946875-0.32296875,0.1040625-2168*0.32296875,0.08946875-0.3375625,0.1040625-1130*0.23540625,0.074875-0.25,0.08946875-830*0.25,0.074875-0.26459375,0.08946875-2038*0.26459375,0.074875-0.2791875,0.08946875-2160*0.2791875,0.074875-0.29378125,0.08946875-2200*0.29378125,0.074875-0.308375,0.08946875-1920*0.308375,0.074875-0.32296875,0.08946875-1992*0.32296875,0.074875-0.3375625,0.08946875-1246*0.23540625,0.06028125-0.25,0.074875-664*0.25,0.06028125-0.26459375,0.074875-1900*0.26459375,0.06028125-0.2791875,0.074875-2274*0.2791875,0.06028125-0.29378125,0.074875-2030*0.29378125,0.06028125-0.308375,0.074875-2248*0.308375,0.06028125-0.32296875,0.074875-1714*0.32296875,0.06028125-0.3375625,0.074875-918*0.26459375,0.0456875-0.2791875,0.06028125-1094*0.2791875,0.0456875-0.29378125,0.06028125-1482*0.29378125,0.0456875-0.308375,0.06028125-1234";
	}
}
