/*
 * Derives the current base stance for live force analysis from the product's sport and the active
 * student's foot length. It recomputes whenever either one changes, and it exposes the result as a
 * non-blocking observable. Dispose only marks the instance as disposed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    public class BaseStanceForceAnalysisLive : IDisposable
    {
        private readonly INonBlockingObservable<IStanceInfo> _currentBaseStanceProp;
        private bool _isDisposed;

        public BaseStanceForceAnalysisLive(int hardwareSensorPlateVersion,
            ILicensedProductModel productModel,
            IActiveStudentService activeStudentService)
        {
            if (productModel == null) throw new ArgumentNullException(nameof(productModel));
            if (activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));
            var sportProp = productModel.Sport;
            // StartWith supplies the current student, so a value exists before any change event. A
            // missing student or foot length becomes 0 mm.
            var footLengthObs = Observable.FromEvent<IStudentInfo>(
                    h => activeStudentService.ActiveStudentChanged += h,
                    h => activeStudentService.ActiveStudentChanged -= h)
                .StartWith(activeStudentService.ActiveStudent)
                .Select(v => Length.FromMillimeters(v?.FootLengthMm ?? 0));
            
            // CombineLatest emits only after both the sport and the foot length have produced a
            // value, and it then emits again on every change to either.
            _currentBaseStanceProp = Observable.CombineLatest(sportProp, footLengthObs, (sport, footLength) => (sport: sport, footLength: footLength))
                .Select(v =>
                {
                    // A sport-specific override stance for this hardware plate version is tried
                    // first. The full force plate stance for the sport is used when no override
                    // applies.
                    return StanceHelper.GetSportOverrideStance(SensorPlateVersions.GetFromVersionNumber(hardwareSensorPlateVersion), v.sport, v.footLength) ?? StanceHelper.GetFullForcePlateStance(v.sport);
                }).CastToNonBlocking();
        }


        public INonBlockingObservable<IStanceInfo> CurrentBaseStance => _currentBaseStanceProp;

        /// <summary>
        /// Nothing is held to release; only the disposed flag is set.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {

            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
