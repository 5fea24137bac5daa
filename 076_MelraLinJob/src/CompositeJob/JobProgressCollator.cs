/*
 * Merges progress from several named jobs into one report. CreateProgress registers each name and
 * routes that job's reports through Transform, which updates the job's stored value and collates
 * all stored values into the output.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Extensions;

namespace MelraLin.Job.CompositeJob
{
	public class JobProgressCollator<TIn, TOut>
	{
		readonly Dictionary<string, TIn> _progress;

		readonly Func<TIn, TIn, TIn> _argFunc;
		readonly Func<IReadOnlyDictionary<string, TIn>, TOut> _collateFunc;

		readonly IProgress<TOut> _p;

		public JobProgressCollator(IProgress<TOut> p, Func<IReadOnlyDictionary<string, TIn>, TOut> collateFunc, Func<TIn, TIn, TIn> argFunc = null)
		{
			this._progress = new Dictionary<string, TIn>();
			this._p = p;
			this._collateFunc = collateFunc;
			this._argFunc = argFunc;
		}

		public Progress<TIn> CreateProgress(string job)
		{
			lock (_progress)
			{
				_progress[job] = default(TIn);
			}
			return _p.CreateTransformProgress<TOut, TIn>(v => Transform(job, v));
		}

		TOut Transform(string job, TIn arg)
		{
			lock (_progress)
			{
				if (_argFunc != null)
				{
					// With a summing combiner, values 3 then 4 leave 7 stored for that job.
					_progress[job] = _argFunc(_progress[job], arg);
				}
				else
				{
					_progress[job] = arg;
				}
				return _collateFunc(_progress);
			}
		}
	}
}
