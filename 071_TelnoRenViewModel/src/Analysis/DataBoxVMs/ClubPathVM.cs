/*
 * Exposes six launch-monitor metrics from an IDataBoxLaunchMonitorVM as bindable properties: face
 * angle, attack angle, club path, dynamic loft, and the horizontal and vertical swing planes. Each
 * metric yields text, and most also yield degrees and a rotation for drawing a line. The
 * constructor subscribes to each source property with WhenAnyValue and turns each derived stream
 * into an ObservableAsPropertyHelper held in a readonly field, so the public getters only read
 * cached values. HasData folds all six sources into one flag. Dispose ends these subscriptions.
 */
using System;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Helpers;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class ClubPathVM: ReactiveUI.ReactiveObject, IClubPathVM, IDisposable {
	/// <summary>
	/// Each helper caches the latest value of one derived stream. Until a value passes the filter,
	/// its Value is the type's default: null for the texts, degrees and transforms, and false for
	/// HasData.
	/// </summary>
	private readonly ObservableAsPropertyHelper<String?> _attackAngleValueTextProp;
	private readonly ObservableAsPropertyHelper<String?> _clubPathValueTextProp;
	private readonly ObservableAsPropertyHelper<Transform?> _dynamicLoftAngleLineTransformProp;
	private readonly ObservableAsPropertyHelper<Nullable<double>> _attackAngleDegreesProp;
	private readonly ObservableAsPropertyHelper<Nullable<double>> _dynamicLoftDegreesProp;
	private readonly ObservableAsPropertyHelper<String?> _dynamicLoftValueTextProp;
	private readonly ObservableAsPropertyHelper<Nullable<double>> _faceAngleDegreesProp;
	private readonly ObservableAsPropertyHelper<Transform?> _faceAngleLineTransformProp;
	private readonly ObservableAsPropertyHelper<String?> _faceAngleValueTextProp;
	private readonly ObservableAsPropertyHelper<Boolean> _hasDataProp;
	private readonly ObservableAsPropertyHelper<Nullable<double>> _horizontalSwingPlaneDegreesProp;
	private readonly ObservableAsPropertyHelper<Transform?> _horizontalSwingPlaneLineTransformProp;
	private readonly ObservableAsPropertyHelper<String?> _horizontalSwingPlaneValueTextProp;

	private readonly ObservableAsPropertyHelper<Nullable<double>> _verticalSwingPlaneDegrees;
	private readonly ObservableAsPropertyHelper<Transform?> _verticalSwingPlaneLineTransformProp;
	private readonly ObservableAsPropertyHelper<String?> _verticalSwingPlaneValueTextProp;

    private bool _isDisposed;

	/// <summary>
	/// The source view model is only observed, never disposed here. Each output subscribes on its
	/// own, so FaceAngle alone is watched by three separate WhenAnyValue chains.
	/// </summary>
	public ClubPathVM(IDataBoxLaunchMonitorVM vm) {
		// The text is the metric's own ToString, so formatting and units come from the metric type
		// rather than from this class.
		_faceAngleValueTextProp = vm.WhenAnyValue(v => v.FaceAngle).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.FaceAngleValueText, scheduler: null);
		// Degrees come from OriginalValue through Convert, independent of the display text.
		_faceAngleDegreesProp = vm.WhenAnyValue(v => v.FaceAngle).WhereNotDefault().Select(v => (double?)v.OriginalValue.Convert((a) => a.Degrees)).ToProperty(this, x => x.FaceAngleDegrees, scheduler: null);
		// If OriginalValue is null, GetValueOrDefault yields a zero angle, so the line is drawn
		// unrotated rather than dropped.
		IObservable<RotateTransform> faceAngleLineTransformProp = vm.WhenAnyValue(v => v.FaceAngle).WhereNotDefault().Select(v => v.OriginalValue).Select(v => new RotateTransform(v!.GetValueOrDefault().Degrees)).Do(v => {
			// Freezing makes each new transform read-only, which lets WPF use it from a thread
			// other than the one that built it.
			v.Freeze();
		});
		_faceAngleLineTransformProp = faceAngleLineTransformProp.ToProperty(this, x => x.FaceAngleLineTransform, scheduler: null);

		// Attack angle gets degrees and text but no line transform.
		_attackAngleDegreesProp = vm.WhenAnyValue(v => v.AttackAngle).WhereNotDefault().Select(v => (double?)v.OriginalValue.Convert((a) => a.Degrees)).ToProperty(this, x => x.AttackAngleDegrees, scheduler: null);


		// The swing plane streams repeat the face angle pattern: degrees, a frozen unnegated
		// rotation, and text.
		_horizontalSwingPlaneDegreesProp = vm.WhenAnyValue(v => v.SwingPlaneHorizontal).WhereNotDefault().Select(v => (double?)v.OriginalValue.Convert((a) => a.Degrees)).ToProperty(this, x => x.HorizontalSwingPlaneDegrees, scheduler: null);
		IObservable<RotateTransform> horizontalSwingPlaneLineTransform = vm.WhenAnyValue(v => v.SwingPlaneHorizontal).WhereNotDefault().Select(v => v.OriginalValue).Select(v => new RotateTransform(v!.GetValueOrDefault().Degrees)).Do(v => {
			v.Freeze();
		});
		_horizontalSwingPlaneLineTransformProp = horizontalSwingPlaneLineTransform.ToProperty(this, x => x.HorizontalSwingPlaneLineTransform, scheduler: null);
		_horizontalSwingPlaneValueTextProp = vm.WhenAnyValue(v => v.SwingPlaneHorizontal).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.HorizontalSwingPlaneValueText, scheduler: null);



		_verticalSwingPlaneDegrees = vm.WhenAnyValue(v => v.SwingPlaneVertical).WhereNotDefault().Select(v => (double?)v.OriginalValue.Convert((a) => a.Degrees)).ToProperty(this, x => x.VerticalSwingPlaneDegrees, scheduler: null);
		IObservable<RotateTransform> verticalSwingPlaneLineTransform = vm.WhenAnyValue(v => v.SwingPlaneVertical).WhereNotDefault().Select(v => v.OriginalValue).Select(v => new RotateTransform(v!.GetValueOrDefault().Degrees)).Do(v => {
			v.Freeze();
		});
		_verticalSwingPlaneLineTransformProp = verticalSwingPlaneLineTransform.ToProperty(this, x => x.VerticalSwingPlaneLineTransform, scheduler: null);
		_verticalSwingPlaneValueTextProp = vm.WhenAnyValue(v => v.SwingPlaneVertical).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.VerticalSwingPlaneValueText, scheduler: null);

		// Club path is exposed only as text, with no degrees or transform.
		_clubPathValueTextProp = vm.WhenAnyValue(v => v.ClubPath).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.ClubPathValueText, scheduler: null);
		_dynamicLoftDegreesProp = vm.WhenAnyValue(v => v.DynamicLoft).WhereNotDefault().Select(v => (double?)v.OriginalValue.Convert((a) => a.Degrees)).ToProperty(this, x => x.DynamicLoftDegrees, scheduler: null);
		// Loft is negated because WPF rotates positive angles clockwise. A loft of 12 degrees
		// becomes RotateTransform(-12), so the line turns counterclockwise. The face and swing
		// plane lines use the angle as it is.
		IObservable<RotateTransform> dynamicLoftAngleLineTransformProp = vm.WhenAnyValue(v => v.DynamicLoft).WhereNotDefault().Select(v => v.OriginalValue).Select(v => new RotateTransform(-v!.GetValueOrDefault().Degrees)).Do(v => {
			v.Freeze();
		});
		_dynamicLoftAngleLineTransformProp = dynamicLoftAngleLineTransformProp.ToProperty(this, x => x.DynamicLoftAngleLineTransform, scheduler: null);

		_dynamicLoftValueTextProp = vm.WhenAnyValue(v => v.DynamicLoft).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.DynamicLoftValueText, scheduler: null);

		_attackAngleValueTextProp = vm.WhenAnyValue(v => v.AttackAngle).WhereNotDefault().Select(v => v.ToString()).ToProperty(this, x => x.AttackAngleValueText, scheduler: null);

		// HasData is true when any of the six metrics has a non-null OriginalValue. Through ?., a
		// metric that is itself null counts as having no data. For example, with only DynamicLoft
		// set the flag is true. This combined stream applies no WhereNotDefault, so a change back
		// to all null also turns the flag false.
		_hasDataProp = vm.WhenAnyValue(
			v => v.ClubPath,
			v => v.AttackAngle,
			v => v.FaceAngle,
			v => v.SwingPlaneHorizontal,
			v => v.DynamicLoft,
			v => v.SwingPlaneVertical,
			(clubPath, attackAngle, faceAngle, swingPlaneHorizontal, dynamicLoft, swingPlateVertical) => clubPath?.OriginalValue is not null ||
				attackAngle?.OriginalValue is not null ||
				faceAngle?.OriginalValue is not null ||
				swingPlaneHorizontal?.OriginalValue is not null ||
				dynamicLoft?.OriginalValue is not null ||
				swingPlateVertical?.OriginalValue is not null
		).ToProperty(this, x => x.HasData);
	}

	/// <summary>
	/// Each getter returns the helper's cached value and does no computation of its own.
	/// </summary>
	public Nullable<double> AttackAngleDegrees => _attackAngleDegreesProp.Value;
	public String? AttackAngleValueText => _attackAngleValueTextProp.Value;
	public String? ClubPathValueText => _clubPathValueTextProp.Value;
	public Transform? DynamicLoftAngleLineTransform => _dynamicLoftAngleLineTransformProp.Value;
	public Nullable<double> DynamicLoftDegrees => _dynamicLoftDegreesProp.Value;
	public String? DynamicLoftValueText => _dynamicLoftValueTextProp.Value;
	public Nullable<double> FaceAngleDegrees => _faceAngleDegreesProp.Value;
	public Transform? FaceAngleLineTransform => _faceAngleLineTransformProp.Value;
	public String? FaceAngleValueText => _faceAngleValueTextProp.Value;
	public Boolean HasData => _hasDataProp.Value;
	public Nullable<double> HorizontalSwingPlaneDegrees => _horizontalSwingPlaneDegreesProp.Value;
	public Transform? HorizontalSwingPlaneLineTransform => _horizontalSwingPlaneLineTransformProp.Value;
	public String? HorizontalSwingPlaneValueText => _horizontalSwingPlaneValueTextProp.Value;
	public Nullable<double> VerticalSwingPlaneDegrees => _verticalSwingPlaneDegrees.Value;
	public Transform? VerticalSwingPlaneLineTransform => _verticalSwingPlaneLineTransformProp.Value;
	public String? VerticalSwingPlaneValueText => _verticalSwingPlaneValueTextProp.Value;
	/// <summary>
	/// Disposing the helpers ends their subscriptions to the source view model, so it stops driving
	/// this object.
	/// </summary>
	public void Dispose() {
        // A second call returns at once.
        if (_isDisposed) return;
        try {
			_faceAngleValueTextProp.Dispose();
			_attackAngleDegreesProp.Dispose();
			_dynamicLoftDegreesProp.Dispose();
			_faceAngleDegreesProp.Dispose();
			_faceAngleLineTransformProp.Dispose();
			_horizontalSwingPlaneLineTransformProp.Dispose();
			_horizontalSwingPlaneDegreesProp.Dispose();
			_horizontalSwingPlaneValueTextProp.Dispose();
			_verticalSwingPlaneDegrees.Dispose();
			_verticalSwingPlaneLineTransformProp.Dispose();
			_verticalSwingPlaneValueTextProp.Dispose();
			_clubPathValueTextProp.Dispose();
			_dynamicLoftAngleLineTransformProp.Dispose();
			_dynamicLoftValueTextProp.Dispose();
			_attackAngleValueTextProp.Dispose();
			_hasDataProp.Dispose();
        } finally {
            // The flag is set in finally, so it is set even if one of the Dispose calls throws.
            _isDisposed = true;
        }
	}
}
