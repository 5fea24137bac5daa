/*
 * Produces a time series of vertical free-moment torque for a force plate or combined force plate
 * view, exposed as an observable of optional sample lists. One constructor time-joins the plate's
 * force samples with centre-of-pressure samples from a separate analysis and recomputes on each
 * emission of that analysis. The other two compute the centre of pressure from each force sample
 * itself and emit a single precomputed list. All three paths share CalculateFreeMoment for the
 * per-sample torque.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MathNet.Spatial.Euclidean;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;
using UnitsNet.NumberExtensions.NumberToTorque;
using ForceSampleExtensions = MelraLin.Collect.ForcePlate.ForceSampleExtensionMethods;

namespace TelnoRen.Model.Analysis
{
    public class TorquePersonView : ITorquePersonView
    {
        public TorquePersonView(IForcePlateView forcePlateView, ICenterOfPressureAnalysis copView)
        {
            if (forcePlateView == null) throw new ArgumentNullException(nameof(forcePlateView));
            if (copView == null) throw new ArgumentNullException(nameof(copView));
            
            LayoutName = forcePlateView.LayoutName;
            // Join uses plain equality on Time, so only force and COP samples with identical
            // timestamps produce a torque value, and the list is rebuilt on every CenterOfPressure
            // emission.
            Samples = copView.CenterOfPressure
                .SelectOpt(a =>
                {
                    return forcePlateView.Data
                        .Join(
                            a.CopSamples,
                            v => v.Time,
                            v => v.Time,
                            (force, cop) =>
                            {
                                var moment = CalculateFreeMoment(force, cop.Cop);
                                return new TimeSample<Torque>(force.Time, moment);
                            }
                        )
                        .ToList();
                });
        }

        

        public TorquePersonView(ICombinedForcePlateView combinedForcePlateView)
        {
            if (combinedForcePlateView == null) throw new ArgumentNullException(nameof(combinedForcePlateView));

            LayoutName = combinedForcePlateView.LayoutName;
            // The list is computed eagerly in the constructor, and Observable.Return emits it once
            // to each subscriber before completing.
            Samples = Observable.Return(
                Optional<IReadOnlyList<TimeSample<Torque>>>.Create(
                    combinedForcePlateView.Data
                        .Select(force =>
                        {
                            // The centre of pressure is derived from the force sample itself, with
                            // a zero length argument, instead of coming from a separate analysis.
                            var cop = ForceSampleExtensions.CalculateCOP(force, Length.Zero);
                            var moment = CalculateFreeMoment(force, cop);
                            return new TimeSample<Torque>(force.Time, moment);
                        }).ToList()
                )
            );
        }

        public TorquePersonView(IForcePlateView forcePlateView)
        {
            if (forcePlateView == null) throw new ArgumentNullException(nameof(forcePlateView));

            LayoutName = forcePlateView.LayoutName;
            Samples = Observable.Return(
                Optional<IReadOnlyList<TimeSample<Torque>>>.Create(
                    forcePlateView.Data
                        .Select(force =>
                        {
                            var cop = ForceSampleExtensions.CalculateCOP(force, Length.Zero);
                            var moment = CalculateFreeMoment(force, cop);
                            return new TimeSample<Torque>(force.Time, moment);
                        }).ToList()
                )
            );
        }

        public string LayoutName { get; }
        public IObservable<Optional<IReadOnlyList<TimeSample<Torque>>>> Samples { get; }

        /// <summary>
        /// Only the Z component of M + F × cop is returned, that is Mz + Fx·copY − Fy·copX. Mx and
        /// My therefore never affect the result, and the COP is treated as lying at z = 0. Example:
        /// Mz = 2 N·m, Fx = 10 N, Fy = 0 and cop = (0, 0.1 m) gives 2 + 10·0.1 = 3 N·m.
        /// </summary>
        public static Torque CalculateFreeMoment(ForceSample force, Length2d cop)
        {
            var cM = new Vector3D(
                force.Mx.NewtonMeters,
                force.My.NewtonMeters,
                force.Mz.NewtonMeters
            );
            var cCop = new Vector3D(cop.X.Meters, cop.Y.Meters, 0);
            var cF = new Vector3D(force.Fx.Newtons, force.Fy.Newtons, force.Fz.Newtons);
            var cFreeMoment = cF.CrossProduct(cCop);
            return (cM + cFreeMoment).Z.NewtonMeters();
        }
    }
}
