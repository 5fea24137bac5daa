/*
 * Reads altimeter data through the supplied delegate, keeping at most one read in flight. It falls
 * back to the last good reading, or a new AltimeterData, when a read times out, fails, returns
 * null or is still busy. ReadAsync asks TryStartRead, under _gate, to either start a read or
 * return the fallback, then waits on that read with the timeout.
 */
#pragma warning disable CA1062
using FSS;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Foresight;

sealed class AltimeterReader(Func<Task<AltimeterData>> readAsync, TimeSpan timeout, TimeProvider timeProvider)
{
	private readonly Func<Task<AltimeterData>> _readAsync = readAsync ?? throw new ArgumentNullException(nameof(readAsync));

	private readonly TimeSpan _timeout = timeout;

	private readonly TimeProvider _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

	private readonly object _gate = new();

	private AltimeterData? _last;

	private Task<AltimeterData>? _pending;

	private long _pendingStarted;

	/// <summary>
	/// Blocks the caller; ConfigureAwait(false) inside ReadAsync keeps the wait from needing the
	/// caller's synchronization context.
	/// </summary>
	public AltimeterData Read() => ReadAsync().GetAwaiter().GetResult();

	internal async Task<AltimeterData> ReadAsync()
	{
		if (!TryStartRead(out Task<AltimeterData>? read, out AltimeterData fallback))
		{
			return fallback;
		}

		try
		{
			// Observe the outcome if the read is abandoned on timeout, so that a later fault is not reported as unobserved
			_ = read.ContinueWith(static t => t.Exception, CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

			AltimeterData? data = await read.WaitAsync(_timeout, _timeProvider).ConfigureAwait(false);

			if (data is not null)
			{
				lock (_gate)
				{
					// Only the read that is still pending may update _last, so an abandoned read
					// that finishes late cannot overwrite newer data.
					if (ReferenceEquals(_pending, read))
					{
						_last = data;
					}
				}

				return data;
			}

			Log.Collect.Warn($"Altimeter read returned no data, using {fallback}");
		}
		catch (TimeoutException) when (read.Exception?.InnerException is not TimeoutException)
		{
			// The filter sends a TimeoutException thrown by the read itself to the general
			// handler, so only the wait's own timeout lands here.
			Log.Collect.Warn($"Altimeter read took longer than {_timeout}, using {fallback}");
		}
		catch (Exception ex)
		{
			Log.Collect.Warn(ex, $"Altimeter read failed, using {fallback}");
		}

		return fallback;
	}

	private bool TryStartRead(out Task<AltimeterData>? read, out AltimeterData fallback)
	{
		read = null;

		lock (_gate)
		{
			if (_pending is { IsCompleted: false })
			{
				// Example: with a timeout of 2 s and a read that takes 10 s, a call at 5 s gets
				// _last. A call at 12 s harvests the finished result below and starts a new read.
				if (_timeProvider.GetElapsedTime(_pendingStarted) < AbandonAfter)
				{
					fallback = _last ?? new AltimeterData();
					Log.Collect.Warn($"Earlier altimeter read has not finished, using {fallback}");
					return false;
				}

				Log.Collect.Warn($"Earlier altimeter read has run for more than {AbandonAfter}, starting a new one");
			}

			if (_pending is { Status: TaskStatus.RanToCompletion } finished && finished.Result is { } result)
			{
				_last = result;
			}

			_pending = null;
			fallback = _last ?? new AltimeterData();

			try
			{
				read = _readAsync();
			}
			catch (Exception ex)
			{
				Log.Collect.Warn(ex, $"Altimeter read failed, using {fallback}");
				return false;
			}

			_pending = read;
			_pendingStarted = _timeProvider.GetTimestamp();
			return true;
		}
	}

	internal static readonly TimeSpan AbandonAfter = TimeSpan.FromSeconds(30);
}
