/*
 * Builds speed and time-left estimates from upload progress reports, in the same way as the
 * download version. The Progress<T> overload adapts its event into an observable, which feeds the
 * observable overload. Progress reports how much of the expected total has been sent.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Networking {
	public static class IDataSendProgressExtensions {
		public static IObservable<TransferEstimationData<IDataSendProgress>> CreateTransferEstimationObservable(this Progress<IDataSendProgress> progress) {
			return Observable
				.FromEventPattern<IDataSendProgress>(h => { progress.ProgressChanged += h; }, h => { progress.ProgressChanged -= h; })
				.Select(e => ((EventPattern<object, IDataSendProgress>) e).EventArgs)
				.CreateTransferEstimationObservable();
		}

		public static IObservable<TransferEstimationData<IDataSendProgress>> CreateTransferEstimationObservable(this IObservable<IDataSendProgress> progressObs) {
			var avgSpeedCalcPeriod = 2000.ms();
			// Each two-second window that has reports becomes one speed sample: the BytesSent
			// values summed and divided by two seconds.
			var avgSpeedStream = progressObs
				.Buffer(avgSpeedCalcPeriod)
				.Where(a => a.Any())
				.Select(a => a.Select(b => b.BytesSent).Sum() / avgSpeedCalcPeriod.TotalSeconds);

			return progressObs.Join(avgSpeedStream,
				l => progressObs,
				r => avgSpeedStream,
				(l, r) => {
					var bytesTillCompletion = l.TotalBytesExpectedToSend - l.TotalBytesSent;

					// For example, 6000 bytes still to send at 3000 bytes per second gives 2
					// seconds. The result is clamped to between zero and one day.
					var estimatedTime = (bytesTillCompletion / r).Clamp(0, 86400);

					return new TransferEstimationData<IDataSendProgress> {
						LastProgress = l,
						Speed = TransferSpeed.FromBytes((long) r),
						TimeLeftEstimation = bytesTillCompletion <= 0 ? 0.s() : TimeSpan.FromSeconds(estimatedTime)
					};
				});
		}

		public static double Progress(this IDataSendProgress progress) {
			// A null report gives 0. 300 of 1200 bytes sent gives 0.25.
			return progress == null ? 0.0 : (double) progress.TotalBytesSent / progress.TotalBytesExpectedToSend;
		}
	}
}
