/*
 * Works out the baseline stance for the current sport and active student from the hardware sensor
 * plate version, and publishes it as a ReactiveUI property. The product model's sport stream is
 * combined with the student's foot length. Each pair is mapped through StanceHelper into
 * CurrentBaseStance, which starts as null. Dispose ends that pipeline.
 */
#region Using Directives

using System;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using ReactiveUI;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces;
using UnitsNet;
using UnitsNet.Units;

#endregion Using Directives

namespace TelnoRen.Model.Analysis
{
	/// <summary>
	/// Stance analyser that takes baseline stance from physical sensor plates
	/// </summary>
	public class ForceDataStanceAnalyser : ReactiveObject, IDisposable
	{
		private readonly ObservableAsPropertyHelper<IStanceInfo> _currentBaseStanceProp;

		private bool _isDisposed;

		public ForceDataStanceAnalyser(int hardwareSensorPlateVersion, ILicensedProductModel productModel, IActiveStudentService activeStudentService)
		{
			if (productModel == null) throw new ArgumentNullException("productModel");
			if (activeStudentService == null) throw new ArgumentNullException("activeStudentService");

			var sportProperty = productModel.Sport;
			// The stream starts with the current student, so a foot length exists before any
			// change event. No student maps to 0 mm, and a student with FootLengthMm 265 gives a
			// Length of 265 millimeters.
			var activeStudentFootLengthMm = Observable.FromEvent<IStudentInfo>(h => activeStudentService.ActiveStudentChanged += h, h => activeStudentService.ActiveStudentChanged -= h)
			.StartWith(activeStudentService.ActiveStudent)
			.Select(v =>
			{
				var res = Length.FromMillimeters(v != null ? (double)v.FootLengthMm : 0);
				return res;
			});

			// CombineLatest waits for the sport stream's first value, so CurrentBaseStance stays
			// null until then. After that, a new sport or a new student recomputes the stance,
			// resolving the plate version number again on each recompute.
			_currentBaseStanceProp = ((IObservable<SportEnum>)sportProperty).CombineLatest(activeStudentFootLengthMm, (sport, footLength) => new { sport, footLength })
				.Select(v => StanceHelper.GetSportOverrideStance(SensorPlateVersions.GetFromVersionNumber(hardwareSensorPlateVersion), v.sport, v.footLength))
				.ToProperty(this, v => v.CurrentBaseStance, null);
		}

		#region Public Properties

		public IStanceInfo CurrentBaseStance => _currentBaseStanceProp.Value;

		#endregion Public Properties

		#region Public Methods

		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				// Disposing the property helper drops the subscription to the sport and student
				// streams. The flag set in finally makes repeat calls no-ops.
				_currentBaseStanceProp.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion Public Methods
	}
}
