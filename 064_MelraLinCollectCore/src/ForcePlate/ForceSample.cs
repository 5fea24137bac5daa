/*
 * Timestamped force values keyed by channel index, held as two parallel lists. A lookup finds a
 * channel's position in the index list and reads the value at the same position. Subtract and
 * WithTime return new samples rather than changing this one. Validate gathers every problem into
 * one message and throws once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Collect.Core.ForcePlate
{
	public class ForceSample : IEnumerable<KeyValuePair<int, double>>,
		MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample<ForceSample>, IValidate
	{
		private readonly IReadOnlyList<int> _indices;
		private readonly IReadOnlyList<double> _values;

		public ForceSample(IReadOnlyList<int> channelIndices, IReadOnlyList<double> values, TimeSpan time)
		{
			if (channelIndices == null)
				throw new ArgumentNullException(nameof(channelIndices));
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			
			// Keeps the lists aligned, since every lookup assumes position i in one matches
			// position i in the other.
			if (channelIndices.Count != values.Count)
				throw new ArgumentException("channelIndices and values parameter must have same length", nameof(values));

			_indices = channelIndices;
			_values = values;
			Time = time;
		}

		public ForceSample(ForceSample forceSample)
		{
			if (forceSample == null)
				throw new ArgumentNullException(nameof(forceSample));
			Time = forceSample.Time;
			// An array from the source sample is shared, not copied; other list types are copied
			// into a new array.
			_indices = forceSample.ChannelIndices as int[] ?? forceSample.ChannelIndices.ToArray();
			_values = forceSample.Values as double[] ?? forceSample.Values.ToArray();
		}


		public static ForceSample Empty { get; } = new ForceSample(Enumerable.Empty<int>().ToArray(),
			Enumerable.Empty<double>().ToArray(), TimeSpan.Zero);

		public IReadOnlyList<int> ChannelIndices => _indices;

		public IReadOnlyList<double> Values => _values;

		public TimeSpan Time { get; }

		/// <summary>
		/// Subtracts channel by channel: this sample {1: 10, 2: 5} minus a zero frame {2: 3} gives
		/// {1: 10, 2: 2}. Every channel of the zero frame must exist here, or it throws.
		/// </summary>
		public ForceSample Subtract(ForceSample avgOrZeroFrame)
		{
			var copyOfValuesArray = Values.ToArray();
			foreach (var channel in avgOrZeroFrame.ChannelIndices)
			{
				if (!ContainsKey(channel))
				{
					throw new InvalidOperationException("Cannot subtract channels absent in the original force sample");
				}
				
				copyOfValuesArray[ChannelIndices.IndexOf(channel)] -= avgOrZeroFrame[channel];
			}
			return new ForceSample(ChannelIndices, copyOfValuesArray, Time);
		}
		
		/// <summary>
		/// Finds the channel's position by linear search of the index list, then reads the value at
		/// that position.
		/// </summary>
		public double this[int channel] => _values[_indices.IndexOf(channel)];
		private bool ContainsKey(int channel) => _indices.Contains(channel);

		
		public ForceSample WithTime(TimeSpan time)
		{
			// The new sample shares the existing lists; only the time differs.
			return new ForceSample(_indices, _values, time);
		}

		public IEnumerator<KeyValuePair<int, double>> GetEnumerator()
		{
			return _indices.Zip(_values, (k, v) => new KeyValuePair<int, double>(k, v)).GetEnumerator();
		}
		public override string ToString()
		{
			return string.Join(", ", this.Select(pair => $"[{pair.Key}: {pair.Value}]"));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		public void Validate()
		{
			Validate(true);
		}

		public void Validate(bool validateNumberOfChannels)
		{
			var sb = new StringBuilder();

			// A zero time counts as invalid, so Empty and any untimed sample fail validation.
			if (Time == TimeSpan.Zero)
			{
				sb.AppendLine("The Time property is equal to TimeSpan.Zero");
			}

			if (Time == TimeSpan.MinValue)
			{
				sb.AppendLine("The Time property is equal to TimeSpan.MinValue");
			}

			if (Time == TimeSpan.MaxValue)
			{
				sb.AppendLine("The Time property is equal to TimeSpan.MaxValue");
			}

			if (validateNumberOfChannels)
			{
				// The required minimum is the number of names in the V2 channel enum; fewer
				// indices fail and more are accepted.
				int numberOfExpectedChannels = Enum.GetNames(typeof(ForcePlateDataChannels.V2)).Length;
				if (_indices.Count < numberOfExpectedChannels)
				{
					sb.AppendLine(string.Format(
						"There are not values specified in this ForceSample, only {0} values are supplied but it must be at least {1}",
						_indices.Count, numberOfExpectedChannels));
				}
			}


			if (sb.ToString().Length > 0)
			{
				throw new ValidationException(sb.ToString());
			}
		}
	}
}
