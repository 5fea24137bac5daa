/*
 * Smooths time series with a Gaussian-weighted moving average and finds local peaks in analysed
 * speed data. Both smoothing overloads convolve each interior point with integer weights from
 * GetConvolutionIntegers and divide by the weight sum. They copy the first and last half-window
 * points unchanged, so the output is as long as the input. FindTops walks the data by repeatedly
 * asking FindLocalTopAfter for the next peak after the previous one.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis
{
	public static class Numerics
	{
		#region Public Methods

		public static List<TimeSample<double>> SmoothBySavitzkyGolay( List<TimeSample<double>> source, int filterWidth) {
			// Data no longer than the window comes back as the same list before the width is
			// checked, so an even width throws only on longer input.
			if ( source.Count <= filterWidth ) {
				Log.Analysis.Debug( $"Can't smooth. Data length [{source.Count}] must be greater than the filter width [{filterWidth}]." );

				return source;
			}

			var result = new List<TimeSample<double>>();

			var halfWindow = ( filterWidth - 1 ) / 2;
			var convCoefficienst = GetConvolutionIntegers( filterWidth );

			var j = filterWidth;
			var index = 0;

			// The loop covers each centre whose full window fits. With 10 samples and width 5,
			// that is centres 2 through 7, giving six smoothed values.
			while ( j < source.Count ) {
				var x = index + halfWindow;
				var t = source[ x ];

				j = index + filterWidth;

				var m = 0d;
				var n = 0d;

				// do the convolution
				for ( var i = -halfWindow; i <= halfWindow; i++ ) {
					var f = source[ x + i ].Data;
					var c = convCoefficienst[ i + ( convCoefficienst.Length - 1 ) / 2 ];

					m += c * f;

					n += c;
				}

				// Dividing by the weight sum normalises the weights, so a constant series stays
				// constant.
				var newData = m / n;

				result.Add( new TimeSample<double>( t.Time, newData ) );

				index++;
			}

			// copy the head and tail of the original data:

			for ( var i = 0; i < halfWindow; i++ ) {
				// Inserting at i keeps the head samples in order ahead of the smoothed values.
				result.Insert( i, source[ i ] );
				result.Add( source[ source.Count - halfWindow + i ] );
			}

			return result;
		}
		/// <summary>
		/// Only Y is smoothed; each output point keeps the X of its centre point. A null source
		/// throws ArgumentException.
		/// </summary>
		public static System.Collections.Generic.IList<Vector2> SmoothBySavitzkyGolay(System.Collections.Generic.IList<Vector2> source,int filterWidth)
		{
			if ( source == null )
				throw new ArgumentException( "shouldn't be null or empty", nameof(source));

			if ( source.Count <= filterWidth ) {
				Log.Analysis.Debug( $"Can't smooth. Data length [{source.Count}] must be greater than the filter width [{filterWidth}]." );

				return source;
			}

			var result = new System.Collections.Generic.List<Vector2>();

			var halfWindow = ( filterWidth - 1 ) / 2;
			var convCoefficienst = GetConvolutionIntegers( filterWidth );

			var j = filterWidth;
			var index = 0;

			while ( j < source.Count ) {
			    var x = index + halfWindow;

				j = index + filterWidth;

				var m = 0d;
				var n = 0d;

				// do the convolution
				for ( var i = -halfWindow; i <= halfWindow; i++ ) {
					var f = source[ x + i ].Y;
					var c = convCoefficienst[ i + ( convCoefficienst.Length - 1 ) / 2 ];

					m += c * f;

					n += c;
				}

				var newData = m / n;

				result.Add( new Vector2( source[ x ].X, newData ) );

				index++;
			}

			// copy the head and tail of the original data:

			for ( var i = 0; i < halfWindow; i++ ) {
				result.Insert( i, source[ i ] );
				result.Add( source[ source.Count - halfWindow + i ] );
			}

			return result;
		}

		#endregion

		#region Non-Public Methods

		private static int[] GetConvolutionIntegers(int filterWidth) {
			if ( filterWidth % 2 == 0 )
				throw new ArgumentException( "filterWidth must be odd, and not even." );

			if ( filterWidth < 1 )
				throw new ArgumentException( "filterWidth can't be less than 1." );

			// For width 5, fac is 66 and sd is 2, which gives weights 7, 11, 13, 11, 7 after
			// truncation, summing to 49.
			var fac = Convert.ToInt32( Math.Pow( filterWidth, 2.6 ) );
			var halfWindow = Convert.ToInt32( ( filterWidth - 1 ) / 2 );
			var sd = Math.Sqrt( halfWindow * 2.0 );
			var result = new int[ filterWidth ];

			for ( var i = -halfWindow; i <= halfWindow; i++ ) {

				var sqrtTwoPi = sd * Math.Sqrt( 2.0 * Math.PI );
				var top = 2.0 * Math.Pow( sd, 2.0 );
				var bottom = Math.Pow( Math.E, -Math.Pow( i - 0.0, 2.0 ) / top );
				var resF = 0.0 + fac * 1.0 / sqrtTwoPi * bottom;

				result[ i + halfWindow ] = ( int )resF;

			}

			return result;
		}

		/// <summary>
		/// Returns the last element of the first run of positive Speed after the reference time.
		/// For example, speeds -1, 2, 3, -1 return the element with 3. Returns null if no element
		/// is later or if the run reaches the end of the data.
		/// </summary>
		private static AnalyzeInfo1D FindLocalTopAfter( IList<AnalyzeInfo1D> data, TimeSpan referenceTime) {
			var index = GetIndexWithTimeAfter( data, referenceTime );

			if ( index < 0 )
				return null;

			for ( ; index < data.Count; index++ ) {
				if ( data[ index ].Speed > 0.0 )
					break;
			}

			for ( ; index < data.Count; index++ ) {
				if ( data[ index ].Speed <= 0.0 ) {
					return index == 0 ? data[ 0 ] : data[ index - 1 ];
				}
			}

			return null;
		}
		private static int GetIndexWithTimeAfter(IList<AnalyzeInfo1D> data, TimeSpan referenceTime)
		{
			for (var i = 0; i < data.Count; i++)
			{
				if (data[i].Time > referenceTime)
					return i;
			}

			return -1;
		}
		public static IList<AnalyzeInfo1D> FindTops( IList<AnalyzeInfo1D> analysis, double min, TimeSpan start, TimeSpan end ) {
			var results = new List<AnalyzeInfo1D>();

			// Each search starts strictly after the previous top's time. A top later than end
			// stops the walk, and tops below min are skipped but still move the walk forward.
			for ( var item = FindLocalTopAfter( analysis, start ); item != null && item.Time <= end; item = FindLocalTopAfter( analysis, item.Time ) ) {
				if ( item.Element >= min )
					results.Add( item );
			}

			return results;
		}

		#endregion
	}
}
