/*
 * Bundles what a graph needs to draw one range: processed and raw time samples, bookmarks, the
 * time range to show, a formatter that turns a value into text, and the scale settings. The
 * constructor stores the samples, bookmarks and formatter as given, and packs the five scale
 * arguments into one GraphScaleParameters object. ToString dumps the contents as a multi-line text
 * for debugging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bookmarks = TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkList;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.ViewModel.Interfaces
{
	public class GraphVisualHostData
	{
		public GraphVisualHostData(IEnumerable<TimeSample<double>> samples, IEnumerable<TimeSample<double>> rawSamples, Bookmarks bookmarks, double minScale, double maxScale, MinMaxValue<double> idealRange, double yAxisZero, double maxYAxisRangeForColorGradient, TimeInterval rangeToDisplay, Func<double, string> valueToStringFunc)
		{
			// Only the samples, raw samples and formatter are checked for null; bookmarks and the
			// range are stored as passed.
			Samples = samples ?? throw new ArgumentNullException("samples");
			RawSamples = rawSamples ?? throw new ArgumentNullException("rawSamples");
			Bookmarks = bookmarks;
			RangeToDisplay = rangeToDisplay;
			ValueFormatter = valueToStringFunc ?? throw new ArgumentNullException("valueToStringFunc");

			// Min and max scale, Y axis zero, gradient range and ideal range travel together from
			// here on, read back through GraphScale.
			GraphScale = new GraphScaleParameters(minScale, maxScale, yAxisZero, maxYAxisRangeForColorGradient, idealRange);
		}

		public TimeInterval RangeToDisplay { get; }
		public IEnumerable<TimeSample<double>> Samples { get; }
		public IEnumerable<TimeSample<double>> RawSamples { get; }
		public Bookmarks Bookmarks { get; }
		public Func<double, string> ValueFormatter { get; }
		public GraphScaleParameters GraphScale { get; }

		/// <summary>
		/// Debug helper
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.AppendLine($"--- {nameof(GraphVisualHostData)} instance ---");
			// Count() walks the whole sequence, so a lazily built sample source is enumerated once
			// more on every call.
			builder.AppendLine($"# Samples: {Samples.Count()}");

			foreach (var bookmark in Bookmarks)
				builder.AppendLine($"Bookmark {bookmark.Name}: {bookmark.Time}");

			// The ideal range is optional, so its line is written only when one was given.
			if (GraphScale.IdealRange != null)
				builder.AppendLine($"Ideal range: Max: {GraphScale.IdealRange.Max}, Min: {GraphScale.IdealRange.Min}");

			builder.AppendLine($"Graph Scale: Max: {GraphScale.MaxScale}, Min: {GraphScale.MinScale}");
			builder.AppendLine($"Y axis zero: {GraphScale.YAxisZero}");
			builder.AppendLine($"Max Y axis range for colour gradient: {GraphScale.MaxYAxisRangeForColorGradient}");

			return builder.ToString();
		}
	}
}
