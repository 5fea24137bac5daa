/*
 * Derives capture time windows around a trigger point from the latest capture parameters. It also
 * chooses between real and stress capture settings. The parameters arrive through a subscription
 * made in the constructor, and that subscription is released on Dispose.
 */
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System;

namespace TelnoRen.Model.Capture;

public sealed class CaptureTimingModel : ICaptureTimingModel
{
	/// <summary>
	/// Zero is a valid trigger point; only negative values are rejected.
	/// </summary>
	public static bool IsValidTriggerPoint(TimeSpan triggerPoint) => triggerPoint >= TimeSpan.Zero;
	
	private readonly ICaptureSettings _realCaptureSettings;
	private readonly ICaptureSettings _stressCaptureSettings = new CaptureSettingsStress();
	private readonly ICaptureSettingsVolatile _realCaptureSettingsVolatile = new CaptureSettingsVolatileReal();
	private readonly ICaptureSettingsVolatile _stressCaptureSettingsVolatile = new CaptureSettingsVolatileStress();
	/// <summary>
	/// Holds the parameters subscription so that Dispose can release it.
	/// </summary>
	private readonly DisposableGroup _cds = [];

	/// <summary>
	/// Overwritten on each emission. The interval methods dereference it with !, so the observable
	/// must have emitted before they are called.
	/// </summary>
	private ICaptureParameters? _currentCaptureParameters;
	private bool _isDisposed;

	public CaptureTimingModel(
		ICaptureSettings realCaptureSettings,
		ICurrentCaptureParametersModel currentCaptureParametersModel
	)
	{
		_realCaptureSettings = realCaptureSettings ?? throw new ArgumentNullException(nameof(realCaptureSettings));
		ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);

		currentCaptureParametersModel
			.CurrentCaptureParameters
			.Subscribe(parameters => _currentCaptureParameters = parameters)
			.AddTo(_cds);
	}

	/// <summary>
	/// The window has the width of the before-trigger duration, shifted earlier by the maximum
	/// video and data delay. For example, with trigger 10 s, delay 0.5 s and before 2 s, the end is
	/// 9.5 s and the begin is 10 − 2.5 = 7.5 s.
	/// </summary>
	public TimeInterval GetCheckDataInterval(TimeSpan triggerPoint)
	{
		var systemTriggerToTriggerOnEventAndDataEvent		= SettingsVolatile.MaxVideoAndDataDelay;
		var triggerOnEventAndDataEvent						= triggerPoint - systemTriggerToTriggerOnEventAndDataEvent;
		var beforeTriggerDuration							= _currentCaptureParameters!.BeforeTriggerDuration;
		var triggerOnEventAndDataEventToCheckMustBegin		= beforeTriggerDuration + systemTriggerToTriggerOnEventAndDataEvent;
		var dataCheckIntervalEnd							= triggerOnEventAndDataEvent;
		var dataCheckIntervalBegin							= triggerPoint - triggerOnEventAndDataEventToCheckMustBegin;

		return new TimeInterval(dataCheckIntervalBegin, dataCheckIntervalEnd);
	}

	/// <summary>
	/// For example, with system trigger 10 s, before 2 s and after 3 s, the capture runs from 8 s
	/// to 13 s.
	/// </summary>
	public TimeInterval GetCaptureTimeInterval(TimeSpan systemTriggerPoint)
	{
		var beforeTriggerDuration	= _currentCaptureParameters!.BeforeTriggerDuration;
		var afterTriggerDuration	= _currentCaptureParameters.AfterTriggerDuration;
		var captureStart			= systemTriggerPoint - beforeTriggerDuration;
		var captureEnd				= systemTriggerPoint + afterTriggerDuration;

		return new TimeInterval(captureStart, captureEnd);
	}

	private bool AfterburnerEnabled { get; set; }

	/// <summary>
	/// Both settings properties switch together on the same flag, so the stress and real sets are
	/// never mixed.
	/// </summary>
	public ICaptureSettings Settings => AfterburnerEnabled ? _stressCaptureSettings : _realCaptureSettings;

	public ICaptureSettingsVolatile SettingsVolatile => AfterburnerEnabled ? _stressCaptureSettingsVolatile : _realCaptureSettingsVolatile;

	/// <summary>
	/// The flag is set in finally, so a second call returns early even if the first disposal threw.
	/// </summary>
	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			_cds.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}
}
