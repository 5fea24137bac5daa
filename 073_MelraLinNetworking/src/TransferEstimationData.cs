/*
 * One estimate: the latest report, the time left and the averaged speed. Only this assembly can
 * set them.
 */
using System;
using MelraLin.Utils;

namespace MelraLin.Networking {
	public struct TransferEstimationData<T> {
		public T LastProgress { get; internal set; }
		public TimeSpan TimeLeftEstimation { get; internal set; }
		public TransferSpeed Speed { get; internal set; }
	}
}
