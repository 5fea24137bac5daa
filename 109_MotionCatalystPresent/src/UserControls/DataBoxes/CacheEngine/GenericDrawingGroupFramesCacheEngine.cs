/*
 * Caches rendered art for each time sample and returns it for a requested playback time. The
 * constructor indexes the samples by timestamp ticks and keeps a sorted key list. GetFrame
 * resolves a time to an exact or fallback frame. GetFrameArt and Pregenerate call Renderer only
 * when a frame's stored render parameter differs from the requested one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
public sealed class GenericDrawingGroupFrame<TKey,TValue,TArt,TRenderParam>
	{
		public readonly TKey Key;
		public readonly TValue Value;
		private TRenderParam _renderParam;
		
		public GenericDrawingGroupFrame(TKey key, TValue value)
		{
			Key = key;
			Value = value;
			LastRenderTime = DateTime.MinValue;
		}

		/// <summary>
		/// A render is needed when nothing is stored or the parameter has changed: art drawn at
		/// size A and asked for at A is reused, while a request at B renders again.
		/// </summary>
		public bool IsRenderRequired(TRenderParam renderParam) => _renderParam.IsDefault() || !renderParam.Equals(_renderParam);
		
		public TArt Art { get; private set; }
		
		public DateTime LastRenderTime { get; private set; }
		public void SetDrawing(TArt art, TRenderParam renderParam)
		{
			Art = art;
			if (art != null)
			{
				_renderParam = renderParam;
				LastRenderTime = DateTime.Now;
			}
			else
			{
				// Null art resets the parameter and the time, so the next request renders again.
				_renderParam = default;
				LastRenderTime = DateTime.MinValue;
			}
		}
	}
	
	public class GenericDrawingGroupFramesCacheEngine<TFrameData,TInterframeData,TArt,TRenderParam>
	{
		public DrawingGroupRenderDelegate Renderer { get; }
		public readonly TInterframeData InterFrameData;
		private readonly ConcurrentDictionary<long, GenericDrawingGroupFrame<TimeSpan,TFrameData,TArt,TRenderParam>> _timeToFrame = new ConcurrentDictionary<long, GenericDrawingGroupFrame<TimeSpan,TFrameData,TArt,TRenderParam>>();
		private readonly List<long> _sortedTimeKeys;

		public delegate TArt DrawingGroupRenderDelegate(TRenderParam renderParam, TFrameData frameData, TInterframeData interframeData);
		
		internal GenericDrawingGroupFramesCacheEngine(DrawingGroupRenderDelegate renderer, IReadOnlyList<TimeSample<TFrameData>> frameData, TInterframeData interFrameData)
		{
			Renderer = renderer;
			InterFrameData = interFrameData;
			for (int i = 0; i < frameData.Count; i++)
			{
				TimeSample<TFrameData> item = frameData[i];
				// Keys are ticks, so a sample at 0.5 s is stored under 5,000,000; a later sample
				// with the same time replaces an earlier one.
				_timeToFrame[item.Time.Ticks]=new GenericDrawingGroupFrame<TimeSpan, TFrameData,TArt,TRenderParam>(item.Time, item.Data);
			}
			var keys = _timeToFrame.Keys.ToList();
			keys.Sort();
			_sortedTimeKeys = keys;
		}

		/// <summary>
		/// Empties only the frame dictionary; the sorted keys stay, and the IsEmpty check in
		/// GetFrame then makes every lookup return no art.
		/// </summary>
		public void Clear()
		{
			_timeToFrame.Clear();
		}

		public TArt GetFrameArt(TimeSpan time, TRenderParam renderParam)
		{
			try
			{
				GenericDrawingGroupFrame<TimeSpan,TFrameData,TArt,TRenderParam> frame = GetFrame(time);
				if(frame==null)
					return default;

				if (!frame.IsRenderRequired(renderParam))
				{
					return frame.Art;
				}
				TArt geometry = Renderer(renderParam, frame.Value,InterFrameData);
				frame.SetDrawing(geometry,renderParam);
				return frame.Art;
			}
			catch (Exception e)
			{
				Log.Present.Error(e);
				return default;
			}
		}
		
		private GenericDrawingGroupFrame<TimeSpan, TFrameData, TArt, TRenderParam>? GetFrame(TimeSpan time)
		{
			if (_timeToFrame.IsEmpty)
				return null;
			if (_timeToFrame.TryGetValue(time.Ticks, out var frame))
				return frame; // Return the frame if found in cache.
			// A time that falls between samples uses the key chosen by a search over the sorted
			// list built in the constructor.
			var nearestValue = BinarySearchUtils.BinarySearchNearest(_sortedTimeKeys, time.Ticks);
			return _timeToFrame[nearestValue];
		}
		
		public void Pregenerate(TRenderParam size, CancellationToken token=default )
		{
			var cancellableEnumerable = _sortedTimeKeys.WithCancellation(token);
			// Frames render in parallel, each key once, so Renderer must accept concurrent calls;
			// unlike GetFrameArt, an exception here is not caught.
			Parallel.ForEach(cancellableEnumerable, sortedTimeKey =>
			{
				if(_timeToFrame.TryGetValue(sortedTimeKey, out var frame))
				{
					if (frame.IsRenderRequired(size))
					{
						TArt geometry = Renderer(size, frame.Value,InterFrameData);
						frame.SetDrawing(geometry,size);
					}
				}
			});
		}
	}
}
