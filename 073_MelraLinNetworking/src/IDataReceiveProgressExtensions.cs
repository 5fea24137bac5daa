/*
 * Turns download progress reports into a stream of speed and time-left estimates. The Progress<T>
 * overload wraps the ProgressChanged event as an observable and hands it to the observable
 * overload. That overload averages received bytes over two-second windows and joins each report
 * with those averages. Progress gives the completed fraction.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Networking {
	public static class IDataReceiveProgressExtensions {
		public static IObservable<TransferEstimationData<IDataReceiveProgress>> CreateTransferEstimationObservable(this Progress<IDataReceiveProgress> progress) {
			return Observable
				.FromEventPattern<IDataReceiveProgress>(h => { progress.ProgressChanged += h; }, h => { progress.ProgressChanged -= h; })
				.Select(e => ((EventPattern<object, IDataReceiveProgress>) e).EventArgs)
				.CreateTransferEstimationObservable();
		}

		public static IObservable<TransferEstimationData<IDataReceiveProgress>> CreateTransferEstimationObservable(this IObservable<IDataReceiveProgress> progressObs) {
			var avgSpeedCalcPeriod = 2000.ms();
			// Reports are gathered into two-second windows, and empty windows are dropped. The
			// speed is the sum of BytesReceived divided by two seconds, so chunks of 1000 and 3000
			// bytes give 2000 bytes per second.
			var avgSpeedStream = progressObs
				.Buffer(avgSpeedCalcPeriod)
				.Where(a => a.Any())
				.Select(a => a.Select(b => b.BytesReceived).Sum() / avgSpeedCalcPeriod.TotalSeconds);

			return progressObs.Join(avgSpeedStream,
				l => progressObs,
				r => avgSpeedStream,
				(l, r) => {
					var bytesTillCompletion = l.TotalBytesExpectedToReceive - l.TotalBytesReceived;

					// Remaining bytes divided by speed, kept between zero and a day in seconds.
					// For example, 10000 bytes left at 2000 bytes per second gives 5 seconds.
					var estimatedTime = (bytesTillCompletion / r).Clamp(0, 86400);

					return new TransferEstimationData<IDataReceiveProgress> {
						LastProgress = l,
						Speed = TransferSpeed.FromBytes((long) r),
						TimeLeftEstimation = bytesTillCompletion <= 0 ? 0.s() : TimeSpan.FromSeconds(estimatedTime)
					};
				});
		}

		public static double Progress(this IDataReceiveProgress progress) {
			// A null report counts as zero. Otherwise 250 of 1000 bytes gives 0.25. Because this
			// is double division, a zero expected total yields NaN or infinity, not an exception.
			return progress == null ? 0.0 : (double) progress.TotalBytesReceived / progress.TotalBytesExpectedToReceive;
		}
	}
}
