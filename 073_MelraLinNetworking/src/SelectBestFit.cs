/*
 * Picks the thumbnail whose pixel area is closest to the target area. If that one is smaller than
 * the target, the next larger one is used instead, unless its area is at least twice the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Networking {
	public static class SelectBestFit {
		public static T SelectBestFitThumbnail<T>(IEnumerable<T> thumbnails, Size pixelBounds) where T : IThumbnail {
			if (thumbnails == null) return default(T);

			// The input is copied into a list so it is enumerated only once.
			thumbnails = thumbnails.ToList();
			if (!thumbnails.Any()) return default(T);

			var pixels = pixelBounds.Width * pixelBounds.Height;

			var best = EnumerableExtensions.MinBy(thumbnails, t => {
				var w = t.Width;
				var h = t.Height;
				return Math.Abs(pixels - w * h);
			});

			if (best.Width * best.Height >= pixels) return best;

			var list = thumbnails.OrderBy(a => a.Width * a.Height).ToList();
			var bestIndex = list.IndexOf(best);
			if (bestIndex == list.Count - 1) return best;

			var nextBiggest = list[bestIndex + 1];
			// For a 100x100 target (10000 pixels) with a closest thumbnail of 9000, a next size of
			// 15000 is chosen. A next size of 20000 or more keeps the 9000 one.
			if (nextBiggest.Width * nextBiggest.Height >= pixels * 2) return best;

			return nextBiggest;
		}
	}
}
