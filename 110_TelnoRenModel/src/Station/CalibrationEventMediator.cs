/*
 * Relays calibration-completed notifications: PublishCalibrationCompleted pushes a station id
 * synchronously to everyone currently subscribed to CalibrationCompleted.
 */
using TelnoRen.Model.Interfaces.Station;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.Model.Station
{
	public sealed class CalibrationEventMediator : ICalibrationEventMediator, IDisposable
	{
		private readonly Subject<Guid> _calibrationCompleted = new();

		/// <summary>
		/// AsObservable hides the subject, so subscribers cannot push values themselves.
		/// </summary>
		public IObservable<Guid> CalibrationCompleted =>
			_calibrationCompleted.AsObservable();

		public void PublishCalibrationCompleted(Guid stationId)
		{
			_calibrationCompleted.OnNext(stationId);
		}

		public void Dispose()
		{
			_calibrationCompleted.Dispose();
		}
	}
}
