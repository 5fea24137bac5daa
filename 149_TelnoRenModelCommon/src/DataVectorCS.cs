/*
 * Keeps two running-sum buffers beside the vector's own elements: the first sums the element
 * values, and the second sums the first. Add extends both buffers from their last entries, and
 * AddRange passes each element through Add. Remove, RemoveRange and AddElementwiseBy rebuild both
 * buffers from the full contents through CumSum. For values 1, 2, 3 the buffers become 1, 3, 6 and
 * 1, 4, 10.
 */
using System.Collections.Generic;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;

namespace TelnoRen.Model.Common
{
	/// <summary>
	/// Data vector that keeps cumulative sum buffers of its elements.
	/// </summary>
	public class DataVectorCS : DataVector
	{
		private DataVector _cumsum1 = new DataVector();
		private DataVector _cumsum2 = new DataVector();
		
		/// <summary>
		/// Cumulative sum vector 1.
		/// </summary>
		public DataVector CumSum1
		{
			get { return _cumsum1; }
		}
		
		/// <summary>
		/// Cumulative sum vector 2.
		/// </summary>
		public DataVector CumSum2
		{
			get { return _cumsum2; }
		}
		
		public override void Add(DataInfo element)
		{
			base.Add(element);

            #region Cumulative sum 1
            
			DataInfo dt;
			if (_cumsum1.Count > 0)
			{
				double newValue = element.Value + _cumsum1.LastElement.Value;
				dt = new DataInfo(element.Unit, newValue, element.Time);
				_cumsum1.Add(dt);
			}
			else
			{
				_cumsum1.Add(element);
			}
			
			#endregion
			
			#region Cumulative sum 2
			if (_cumsum2.Count > 0)
			{
				// Reads the entry just added to the first buffer, so the first buffer must be
				// updated before this step; a second value 2 after 1 gives 3 + 1 = 4.
				double newValue = _cumsum1.LastElement.Value + _cumsum2.LastElement.Value;
				dt = new DataInfo(element.Unit, newValue, element.Time);
				_cumsum2.Add(dt);
			}
			else
			{
				_cumsum2.Add(element);
			}
			#endregion
		}
		
		
		/// <summary>
		/// Adds a new element at the end of this DataVectorCS.
		/// </summary>
		/// <param name="otherVector">Vector to add items from.</param>
		public override void AddRange(IDataVector otherVector)
		{
			if (otherVector == null)
				return;
			
			foreach (DataInfo element in otherVector)
				Add(element);
		}
		
		public override void Remove(int index)
		{
			base.Remove(index);
			RecalculateCumsumBuffers();
		}
		
		public override void RemoveRange(int startIndex, int count)
		{
			base.RemoveRange(startIndex, count);
			RecalculateCumsumBuffers();
		}
		
		public override IDataVector AddElementwiseBy(double term)
		{
			base.AddElementwiseBy(term);
			RecalculateCumsumBuffers();

			return this;
		}

		/// <summary>
		/// Clears all elements in this vector.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_cumsum1.Clear();
			_cumsum2.Clear();
		}

		void RecalculateCumsumBuffers()
		{
			//recalc buffers
			_cumsum1 = CumSum(this);
			// Replaces both buffer objects, so a CumSum1 or CumSum2 reference taken before a
			// removal no longer follows this vector.
			_cumsum2 = CumSum(_cumsum1);
		}


		static DataVector CumSum(IEnumerable<DataInfo> source)
		{
			DataVector v = new DataVector();

			double sum = 0d;
			double next = 0d;

			foreach (DataInfo dt in source)
			{
				// Any non-numeric element stops the whole rebuild with a TelnoRenException.
				if (!dt.IsNumeric)
					throw new TelnoRenException("Can't run cumsum if not all elements of the source are numeric. Element [" + dt.Value + "] was of unit [" + dt.Unit + "].");

				next = sum + dt.Value;
				v.Add(new DataInfo(dt.Unit, next, dt.Time));
				sum = next;
			}

			return v;
		}
	}
}
